/*
 * Builds the view model for a wireless interface update. It has a filter over SSID, role, security
 * mode and wireless element label, a data part with the new values, and an optional send time.
 * Selected criteria become case-insensitive equality filters keyed by
 * EUpdateWirelessInterfaceFilterKey. Validate applies the same three rules as the wireless element
 * model: at least one criterion, at least one valid data field, and a future send time if one is
 * given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;

public class WirelessInterfaceUpdateFilterVM
{
    #region Properties Ssid field

    /// <summary>
    /// Ssid is the only criterion selected by default, so a new filter yields one Ssid filter whose
    /// value is null until Ssid is set.
    /// </summary>
    public bool IsSsidFieldSelected { get; set; } = true;

    public List<string> SsidFilterEntries { get; set; } = new List<string>();

    public string? Ssid { get; set; }
    #endregion

    #region Properties Role filter field

    public bool IsRoleFieldSelected { get; set; } = false;

    public List<EWirelessRole> RoleFilterEntries { get; set; } = new List<EWirelessRole>();

    public EWirelessRole Role { get; set; }

    #endregion

    #region Properties SecurityMode filter field

    public bool IsSecurityModeFieldSelected { get; set; } = false;

    public List<EWirelessSecurityMode> SecurityModeFilterEntries { get; set; } = new List<EWirelessSecurityMode>();

    public EWirelessSecurityMode SecurityMode { get; set; }

    #endregion

    #region Properties WirelessElementLabel filter field

    /// <summary>
    /// This flag's value is held in WirelessElementLabel, declared below in a separate region.
    /// </summary>
    public bool IsWirelessElementLabelFieldSelected { get; set; } = false;

    public List<string> WirelessElementLabelFilterEntries { get; set; } = new List<string>();

    #endregion

    #region Properties 

    public string? WirelessElementLabel { get; set; } 

    #endregion

    #region Publics

    /// <summary>
    /// True if any of the four flags is set. WirelessInterfaceUpdateVM.Validate reports a missing
    /// selection criterion when this is false.
    /// </summary>
    public bool HasAnySelectedUpdateField()
    {
        return IsSsidFieldSelected || IsRoleFieldSelected || IsSecurityModeFieldSelected ||
               IsWirelessElementLabelFieldSelected;
    }

    /// <summary>
    /// Adds one filter per selected flag, in the order Ssid, Role, SecurityMode, ElementLabel, each
    /// with EqualsIgnoreCase. For example, only Role selected gives a single Role filter whose
    /// value is Role.ToString(). String values go through unchanged, null included, and nothing
    /// selected gives an empty list.
    /// </summary>
    public List<TUpdateFilter<EUpdateWirelessInterfaceFilterKey>> GetFilterFields()
    {
        var result = new List<TUpdateFilter<EUpdateWirelessInterfaceFilterKey>>();

        if (IsSsidFieldSelected)
        {
            result.Add(new TUpdateFilter<EUpdateWirelessInterfaceFilterKey>
            {
                Key = EUpdateWirelessInterfaceFilterKey.Ssid,
                Value = Ssid,
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        if (IsRoleFieldSelected)
        {
            result.Add(new TUpdateFilter<EUpdateWirelessInterfaceFilterKey>
            {
                Key = EUpdateWirelessInterfaceFilterKey.Role,
                Value = Role.ToString(),
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        if (IsSecurityModeFieldSelected)
        {
            result.Add(new TUpdateFilter<EUpdateWirelessInterfaceFilterKey>
            {
                Key = EUpdateWirelessInterfaceFilterKey.SecurityMode,
                Value = SecurityMode.ToString(),
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        if (IsWirelessElementLabelFieldSelected)
        {
            // The WirelessElementLabel criterion is sent under the ElementLabel key.
            result.Add(new TUpdateFilter<EUpdateWirelessInterfaceFilterKey>
            {
                Key = EUpdateWirelessInterfaceFilterKey.ElementLabel,
                Value = WirelessElementLabel,
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        return result;
    }

    #endregion
}

/// <summary>
/// The localizer from the constructor supplies all messages, including those from Data.Validate.
/// </summary>
public class WirelessInterfaceUpdateVM : IValidatableObject
{
    #region Properties

    public WirelessInterfaceUpdateFilterVM Filter { get; set; } = new WirelessInterfaceUpdateFilterVM();

    public WirelessInterfaceDataVM Data { get; set; } = new WirelessInterfaceDataVM() { IsSelectionActivated = true };

    public DateTime? PredictedDateTime { get; set; } // Date and Time where the update must be sent to the elements

    #endregion

    #region Localization

    private IStringLocalizer _localize { get; set; }

    #endregion


    #region constructor

    public WirelessInterfaceUpdateVM(IStringLocalizer localize)
    {
        _localize = localize;
    }

    #endregion

    #region IValidatableObject

    /// <summary>
    /// Errors come lazily in the order criterion, data, date. The criterion and missing-data errors
    /// carry no member names. Data.Validate runs only when some data field is selected.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Filter Validation
        if (Filter.HasAnySelectedUpdateField() == false)
        {
            yield return new ValidationResult(_localize["You must specify at least one selection criteria"]);
        }

        // Data Validation
        if (Data.HasAnySelectedField() == false)
        {
            yield return new ValidationResult(_localize["You must specify at least one update item"]);
        }
        else
        {
            foreach (var validationResult in Data.Validate(_localize))
            {
                yield return validationResult;
            }
        }

        // Predicted date and Time
        if (PredictedDateTime != null)
        {
            // A null time skips this check. Otherwise the time must be strictly after
            // DateTime.Now, so exactly now fails. The comparison ignores DateTime Kind.
            if (PredictedDateTime <= DateTime.Now)
            {
                yield return new ValidationResult(_localize["You must specify a valid update date and time"],
                    new[] { nameof(PredictedDateTime) });
            }
        }
    }

    #endregion
}
