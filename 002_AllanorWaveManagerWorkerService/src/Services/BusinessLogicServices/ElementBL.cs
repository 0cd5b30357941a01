/*
 * Wraps the operational repository's read, insert, update and delete calls for Element entities.
 * Each of the five writing methods calls a change hook right after its repository call: status
 * updates call HandleElementStatusChanges, and every other insert, update or delete calls
 * HandleElementDataChanges. Reads return whatever the repository yields and trigger no hook.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;

public class ElementBL : IWmWorkerBL
{
    private readonly ILogger<ElementBL> _logger;
    private readonly IStringLocalizer<ElementBL> _localize;
    private readonly IOperationalRepository _repository;

    public ElementBL(ILogger<ElementBL> logger, 
        IStringLocalizer<ElementBL> localize,
        IOperationalRepository repository)
    {
        _logger = logger;
        _localize = localize;
        _repository = repository;
    }

    internal IEnumerable<Element> GetAllElements()
    {
        return _repository.GetAll<Element>();
    }

    /// <summary>
    /// MODEL lets callers filter on an Element subtype with a predicate written against that
    /// subtype, and get results of that type.
    /// </summary>
    internal IEnumerable<MODEL> GetFilteredElements<MODEL>(Expression<Func<MODEL, bool>> filterExpression) 
        where MODEL : Element
    {
        return _repository.Where(filterExpression);
    }

    internal void AddMultipleElements(List<Element> elements)
    {
        _repository.InsertRange(elements);
        
        HandleElementDataChanges();
    }

    /// <summary>
    /// Accepts any Element subtype, so a list of a derived model can be saved without casting it to
    /// Element first.
    /// </summary>
    internal void UpdateMultipleElements<MODEL>(List<MODEL> elements) where MODEL : Element
    {
        _repository.UpdateRange(elements);
        
        HandleElementDataChanges();
    }

    /// <summary>
    /// Writes the same way as UpdateMultipleElements but fires the status hook instead of the data
    /// hook, so callers pick the method by the kind of change.
    /// </summary>
    internal void UpdateMultipleElementStatuses(List<Element> elements)
    {
        _repository.UpdateRange(elements);
        
        HandleElementStatusChanges();
    }

    internal void DeleteMultipleElements(List<Element> elements)
    {
        _repository.DeleteRange(elements);
        
        HandleElementDataChanges();
    }

    /// <summary>
    /// Deletes by predicate rather than from loaded entities; the data hook fires whether or not
    /// any row matched.
    /// </summary>
    internal void RemoveFilteredElements(Expression<Func<Element, bool>> filterExpression)
    {
        _repository.DeleteWhere(filterExpression);
        
        HandleElementDataChanges();
    }

    internal void HandleElementDataChanges()
    {
    }

    internal void HandleElementStatusChanges()
    {
    }
}
