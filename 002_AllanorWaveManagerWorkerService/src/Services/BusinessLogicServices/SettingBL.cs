/*
 * Reads setting rows of any model type that can supply its own defaults. The first time a type is
 * read and its table is empty, the defaults are seeded. The current setting is the last row the
 * repository returns, with a second, unguarded attempt to insert defaults if the table is still
 * empty.
 */
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using System.Linq.Expressions;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class SettingBL : IWmWorkerBL
    {
        protected readonly ILogger<SettingBL> _logger;
        protected readonly IStringLocalizer<SettingBL> _localize;
        protected readonly IOperationalRepository _repository;
        public SettingBL(ILogger<SettingBL> logger, IStringLocalizer<SettingBL> localize, IOperationalRepository repository)
        {
            _logger = logger;
            _localize = localize;
            _repository = repository;
        }

        internal IEnumerable<T> GetFilteredSettings<T>(Expression<Func<T, bool>> filterExpression) where T : class, ISettingModel<T>, new()
        {
            InitializeDefaultDataIfNeeded<T>();
            return _repository.Where<T>(filterExpression);
        }

        internal T? GetCurrentSetting<T>() where T : class, ISettingModel<T>, new()
        {
            InitializeDefaultDataIfNeeded<T>();
            // "Current" means the last element of GetAll, so it depends on the order the
            // repository returns rows in.
            T? setting = _repository.GetAll<T>().LastOrDefault();
            // This is reached only if the earlier seeding failed, because that failure was logged
            // and swallowed. This second InsertRange is not caught, so its exception propagates.
            // If GetDefaultValues returns an empty list, Last() throws InvalidOperationException.
            if(setting == null)
            {
                List<T> defaultValues = new T().GetDefaultValues();
                _repository.InsertRange(defaultValues);
                setting = defaultValues.Last();
            }
            return setting;
        }

        /// <summary>
        /// Seeds defaults only when the table holds no rows of T. An insert error is logged and not
        /// rethrown, so readers continue against an empty table.
        /// </summary>
        private void InitializeDefaultDataIfNeeded<T>() where T : class, ISettingModel<T>, new()
        {
            List<T> settings = _repository.GetAll<T>();
            if (!settings.Any())
            {
                try
                {
                    _repository.InsertRange(new T().GetDefaultValues());
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error during initialzing default data, error : " + ex.Message);
                }
            }
        }
    }
}
