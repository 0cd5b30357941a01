/*
 * Builds the view model for a wireless element update. It has a filter part holding selection
 * criteria, a data part holding the new values, and an optional time at which the update is sent.
 * The filter turns each selected criterion into a case-insensitive equality filter keyed by
 * EUpdateWirelessElementFilterKey. Validate requires at least one criterion and one data field,
 * passes field checks on to the data model, and rejects a send time that is not in the future.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;

/// <summary>
/// Each criterion has three members: an Is...Selected flag, an entries list and the chosen value.
/// The methods below read only the flags and the values.
/// </summary>
public class WirelessElementUpdateFilterVM
{
    #region Properties Label field

    /// <summary>
    /// Label is the only criterion selected by default. A new filter therefore already passes
    /// HasAnySelectedUpdateField and produces one Label filter, whose value is null until Label is
    /// set.
    /// </summary>
    public bool IsLabelFieldSelected { get; set; } = true;

    public List<string> LabelFilterEntries { get; set; } = new List<string>();

    public string? Label { get; set; }

    #endregion

    #region Properties State filter field

    public bool IsStateFieldSelected { get; set; } = false;

    public List<EState> StateFilterEntries { get; set; } = new List<EState>();

    /// <summary>
    /// An enum value that is never set keeps its zero default, and that zero value is what a
    /// selected criterion sends.
    /// </summary>
    public EState State { get; set; }

    #endregion

    #region Properties Band filter field

    public bool IsBandFieldSelected { get; set; } = false;

    public List<EBand> BandFilterEntries { get; set; } = new List<EBand>();

    public EBand Band { get; set; }

    #endregion

    #region Properties WiFiMode filter field

    public bool IsWiFiModeFieldSelected { get; set; } = false;

    public List<EWiFiMode> WiFiModeFilterEntries { get; set; } = new List<EWiFiMode>();

    public EWiFiMode WiFiMode { get; set; }

    #endregion

    #region Properties ChannelWidth filter field

    public bool IsChannelWidthFieldSelected { get; set; } = false;

    public List<EChannelWidth> ChannelWidthFilterEntries { get; set; } = new List<EChannelWidth>();

    public EChannelWidth ChannelWidth { get; set; }

    #endregion

    #region Properties PrimaryChannel filter field

    public bool IsPrimaryChannelFieldSelected { get; set; } = false;

    public List<int> PrimaryChannelFilterEntries { get; set; } = new List<int>();

    public int PrimaryChannel { get; set; }

    #endregion

    #region Publics

    /// <summary>
    /// True if any of the six flags is set. WirelessElementUpdateVM.Validate reports a missing
    /// selection criterion when this is false.
    /// </summary>
    public bool HasAnySelectedUpdateField()
    {
        return IsLabelFieldSelected || IsStateFieldSelected || IsBandFieldSelected || IsWiFiModeFieldSelected ||
               IsChannelWidthFieldSelected || IsPrimaryChannelFieldSelected;
    }

    /// <summary>
    /// Adds one filter per selected flag, in the fixed order Label, State, Band, WiFiMode,
    /// ChannelWidth, PrimaryChannel, each with EqualsIgnoreCase. Enum values are sent as their
    /// ToString text and PrimaryChannel as decimal text. For example, Label "ap-1" and
    /// PrimaryChannel 36, both selected, give [Label "ap-1", PrimaryChannel "36"]. No flag set
    /// gives an empty list.
    /// </summary>
    public List<TUpdateFilter<EUpdateWirelessElementFilterKey>> GetFilterFields()
    {
        var result = new List<TUpdateFilter<EUpdateWirelessElementFilterKey>>();

        if (IsLabelFieldSelected)
        {
            // Label is copied unchanged, null included.
            result.Add(new TUpdateFilter<EUpdateWirelessElementFilterKey>
            {
                Key = EUpdateWirelessElementFilterKey.Label,
                Value = Label,
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        if (IsStateFieldSelected)
        {
            result.Add(new TUpdateFilter<EUpdateWirelessElementFilterKey>
            {
                Key = EUpdateWirelessElementFilterKey.State,
                Value = State.ToString(),
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        if (IsBandFieldSelected)
        {
            result.Add(new TUpdateFilter<EUpdateWirelessElementFilterKey>
            {
                Key = EUpdateWirelessElementFilterKey.Band,
                Value = Band.ToString(),
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        if (IsWiFiModeFieldSelected)
        {
            result.Add(new TUpdateFilter<EUpdateWirelessElementFilterKey>
            {
                Key = EUpdateWirelessElementFilterKey.WiFiMode,
                Value = WiFiMode.ToString(),
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        if (IsChannelWidthFieldSelected)
        {
            result.Add(new TUpdateFilter<EUpdateWirelessElementFilterKey>
            {
                Key = EUpdateWirelessElementFilterKey.ChannelWidth,
                Value = ChannelWidth.ToString(),
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        if (IsPrimaryChannelFieldSelected)
        {
            result.Add(new TUpdateFilter<EUpdateWirelessElementFilterKey>
            {
                Key = EUpdateWirelessElementFilterKey.PrimaryChannel,
                Value = PrimaryChannel.ToString(),
                ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase
            });
        }

        return result;
    }

    #endregion
}

/// <summary>
/// Combines the filter, the data and the send time. The localizer passed to the constructor
/// supplies every validation message, including those produced inside Data.Validate.
/// </summary>
public class WirelessElementUpdateVM : IValidatableObject
{
    #region Properties

    public WirelessElementUpdateFilterVM Filter { get; set; } = new WirelessElementUpdateFilterVM();

    public WirelessElementDataVM Data { get; set; } = new WirelessElementDataVM() { IsSelectionActivated = true };

    public DateTime? PredictedDateTime { get; set; } // Date and Time where the update must be sent to the elements

    #endregion

    #region Localization

    private IStringLocalizer _localize { get; set; }

    #endregion


    #region constructor

    public WirelessElementUpdateVM(IStringLocalizer localize)
    {
        _localize = localize;
    }

    #endregion

    #region IValidatableObject

    /// <summary>
    /// Yields results lazily, in order: missing criterion, then data errors, then date error. The
    /// first two carry no member names, so they apply to the whole model. Several can be returned
    /// together.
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
            // Field-level data checks run only when some data field is selected, so an empty
            // selection yields just the single message above.
            foreach (var validationResult in Data.Validate(_localize))
            {
                yield return validationResult;
            }
        }

        // Predicted date and Time
        if (PredictedDateTime != null)
        {
            // Requires a time strictly later than the local clock, so a time exactly equal to now
            // fails. The comparison uses ticks and ignores Kind, so the value is compared as local
            // time. A null time skips this check.
            if (PredictedDateTime <= DateTime.Now)
            {
                yield return new ValidationResult(_localize["You must specify a valid update date and time"],
                    new[] { nameof(PredictedDateTime) });
            }
        }
    }

    #endregion
}
