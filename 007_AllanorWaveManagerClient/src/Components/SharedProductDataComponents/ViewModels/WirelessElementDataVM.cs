/*
 * Holds the editable radio settings of one named wireless element: state, band, WiFi mode, channel
 * width, primary channel and maximal transmit power. Each setting has a flag marking it as
 * selected for change. MapWirelessElement fills the model from a
 * CustomizableWirelessElementDataDTO, and Validate checks the fields with messages prefixed by the
 * element name. The Get methods turn the model back into DTOs. The update request carries only
 * selected fields, while the customizable DTO carries all of them and needs every value except the
 * transmit power to be set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Attributes;
using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;

public class WirelessElementDataVM : BaseProductItemDataVM
{
    #region Constructor
    public WirelessElementDataVM()
    {
    }
    #endregion

    #region Constants
    public const string CSV_TARGET_TYPE = "WirelessElement";
    #endregion

    #region Overridden methods
    /// <inheritdoc/>
    public override string GetCsvTargetType() => CSV_TARGET_TYPE;
    #endregion

    #region Csv fields
    [CsvField]
    public EState? State { get; set; }
    /// <summary>
    /// Like the other Is...FieldSelected flags, this starts false; it is passed to validation and
    /// decides whether the value is copied into the update request.
    /// </summary>
    public bool IsStateFieldSelected { get; set; } = false;

    [CsvField]
    public EBand? Band { get; set; }
    public bool IsBandFieldSelected { get; set; } = false;

    [CsvField]
    public EWiFiMode? WiFiMode { get; set; }
    public bool IsWiFiModeFieldSelected { get; set; } = false;

    [CsvField]
    public EChannelWidth? ChannelWidth { get; set; }
    public bool IsChannelWidthFieldSelected { get; set; } = false;

    [CsvField(AllowedValues = "integer (>= 0)")]
    public int? PrimaryChannel { get; set; }
    public bool IsPrimaryChannelFieldSelected { get; set; } = false;
    /// <summary>
    /// A null channel fails because the lifted comparison null &gt;= 0 is false; 0 and 36 pass,
    /// while -1 fails.
    /// </summary>
    public bool IsPrimaryChannelValid => PrimaryChannel >= 0;

    /// <summary>
    /// The CSV column name drops the _dBm suffix. The selection flag is named explicitly because it
    /// is IsMaximalTransmitPowerFieldSelected, not the Is&lt;Property&gt;FieldSelected form that
    /// the other fields follow.
    /// </summary>
    [CsvField(Name = "MaximalTransmitPower", AllowedValues = "integer (>= 0)", SelectionFlagName = nameof(IsMaximalTransmitPowerFieldSelected))]
    public int? MaximalTransmitPower_dBm { get; set; }
    public bool IsMaximalTransmitPowerFieldSelected { get; set; } = false;
    /// <summary>
    /// Unlike the primary channel, a missing power counts as valid, so a selected but empty power
    /// passes validation and is sent as null; -3 fails and 20 passes.
    /// </summary>
    public bool IsMaximalTransmitPower_dBmValid => MaximalTransmitPower_dBm is null
                                                      || MaximalTransmitPower_dBm >= 0;
    #endregion

    #region Computed properties
    /// <summary>
    /// With selection off this returns true at once; otherwise at least one of the six flags must
    /// be set.
    /// </summary>
    public bool HasAnySelectedField()
        => !IsSelectionActivated
           || IsStateFieldSelected
           || IsBandFieldSelected
           || IsWiFiModeFieldSelected
           || IsChannelWidthFieldSelected
           || IsPrimaryChannelFieldSelected
           || IsMaximalTransmitPowerFieldSelected;
    #endregion

    #region Methods
    /// <summary>
    /// Yields results lazily, one per failing check, each tied to its property name. The message
    /// key includes the element prefix built below.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(IStringLocalizer localize)
    {
        // An empty or whitespace name gives no prefix. With the name wlan0, the localizer key
        // becomes "Wireless Element wlan0 : You must specify a valid state". Because the prefix is
        // joined before the lookup, each element name produces its own key.
        string prefix = !string.IsNullOrWhiteSpace(WirelessElementName)
            ? $"Wireless Element {WirelessElementName} : "
            : string.Empty;
        foreach (var validationResult in ValidateRequired(IsStateFieldSelected,
                                                          State,
                                                          nameof(State),
                                                          "You must specify a valid state",
                                                          (errorMessage, fieldId) => new ValidationResult(localize[prefix + errorMessage],
                                                                                                          new[] { fieldId })))
        {
            yield return validationResult;
        }
        foreach (var validationResult in ValidateRequired(IsBandFieldSelected,
                                                          Band,
                                                          nameof(Band),
                                                          "You must specify a valid band",
                                                          (errorMessage, fieldId) => new ValidationResult(localize[prefix + errorMessage],
                                                                                                          new[] { fieldId })))
        {
            yield return validationResult;
        }
        foreach (var validationResult in ValidateRequired(IsWiFiModeFieldSelected,
                                                          WiFiMode,
                                                          nameof(WiFiMode),
                                                          "You must specify a valid WiFi mode",
                                                          (errorMessage, fieldId) => new ValidationResult(localize[prefix + errorMessage],
                                                                                                          new[] { fieldId })))
        {
            yield return validationResult;
        }
        foreach (var validationResult in ValidateRequired(IsChannelWidthFieldSelected,
                                                          ChannelWidth,
                                                          nameof(ChannelWidth),
                                                          "You must specify a valid channel width",
                                                          (errorMessage, fieldId) => new ValidationResult(localize[prefix + errorMessage],
                                                                                                          new[] { fieldId })))
        {
            yield return validationResult;
        }
        // The channel uses the predicate form because its check is the range test in
        // IsPrimaryChannelValid, and the power below does the same with
        // IsMaximalTransmitPower_dBmValid.
        foreach (var validationResult in ValidateWithPredicate(IsPrimaryChannelFieldSelected,
                                                                IsPrimaryChannelValid,
                                                                nameof(PrimaryChannel),
                                                                "You must specify a valid channel",
                                                                (errorMessage, fieldId) => new ValidationResult(localize[prefix + errorMessage],
                                                                                                                new[] { fieldId })))
        {
            yield return validationResult;
        }
        foreach (var validationResult in ValidateWithPredicate(IsMaximalTransmitPowerFieldSelected,
                                                               IsMaximalTransmitPower_dBmValid,
                                                               nameof(MaximalTransmitPower_dBm),
                                                               "You must specify a valid maximal transmit power",
                                                               (errorMessage, fieldId) => new ValidationResult(localize[prefix + errorMessage],
                                                                                                               new[] { fieldId })))
        {
            yield return validationResult;
        }
    }
    /// <summary>
    /// Unselected fields are sent as null; selected fields are copied as they are, including a null
    /// power.
    /// </summary>
    public WirelessElementUpdateRequestDTO GetUpdateRequestDTO() => new()
    {
        State = IsStateFieldSelected ? State : null,
        Band = IsBandFieldSelected ? Band : null,
        WiFiMode = IsWiFiModeFieldSelected ? WiFiMode : null,
        ChannelWidth = IsChannelWidthFieldSelected ? ChannelWidth : null,
        PrimaryChannel= IsPrimaryChannelFieldSelected ? PrimaryChannel : null,
        MaximalTransmitPower_dBm = IsMaximalTransmitPowerFieldSelected ? MaximalTransmitPower_dBm : null,
    };
    /// <summary>
    /// Copies every value whatever the selection. The four enums and PrimaryChannel use .Value and
    /// throw InvalidOperationException when null, while the power may stay null. The name comes
    /// from WirelessElementName.
    /// </summary>
    public CustomizableWirelessElementDataDTO GetCustomizableWirelessElementDataDTO() => new CustomizableWirelessElementDataDTO()
    {
        Name = WirelessElementName,
        State = State!.Value,
        Band = Band!.Value,
        WiFiMode = WiFiMode!.Value,
        ChannelWidth = ChannelWidth!.Value,
        PrimaryChannel = PrimaryChannel!.Value,
        MaximalTransmitPower_dBm = MaximalTransmitPower_dBm,
    };
    /// <summary>
    /// Copies the DTO name into WirelessElementName, which Validate uses for its message prefix;
    /// all selection flags start false.
    /// </summary>
    public static WirelessElementDataVM MapWirelessElement(CustomizableWirelessElementDataDTO we, bool isSelectionActivated) => new WirelessElementDataVM()
    {
        IsSelectionActivated = isSelectionActivated,
        WirelessElementName = we.Name,
        State = we.State,
        Band = we.Band,
        WiFiMode = we.WiFiMode,
        ChannelWidth = we.ChannelWidth,
        PrimaryChannel = we.PrimaryChannel,
        MaximalTransmitPower_dBm = we.MaximalTransmitPower_dBm,
    };
    #endregion

    #region Properties
    /// <summary>
    /// Starts empty, so Validate adds no prefix until a name is set, as MapWirelessElement does.
    /// </summary>
    public string WirelessElementName { get; set; } = string.Empty;
    #endregion
}
