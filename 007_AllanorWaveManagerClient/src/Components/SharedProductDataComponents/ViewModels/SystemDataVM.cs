/*
 * Holds the editable system settings of a product item: hostname, description, one NTP server name
 * and an NTP port. Each setting is paired with a flag saying whether it is selected for change.
 * MapSystemData fills the model from a CustomizableSystemDataDTO, Validate checks the fields
 * through the base class helpers, and the two Get methods turn the model back into DTOs.
 * GetUpdateRequestDTO carries only the selected fields, while GetCustomizableSystemDataDTO carries
 * every field and needs NTPServerPort to have a value.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Attributes;
using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;

public class SystemDataVM : BaseProductItemDataVM
{
    #region Constructor
    public SystemDataVM()
    {
    }
    #endregion

    #region Constants
    public const string CSV_TARGET_TYPE = "System";
    #endregion

    #region Overridden methods
    /// <inheritdoc/>
    public override string GetCsvTargetType() => CSV_TARGET_TYPE;
    #endregion

    #region Csv fields
    [CsvField(AllowedValues = "string")]
    public string? Hostname { get; set; }
    /// <summary>
    /// Each Csv field has a paired Is...FieldSelected flag that starts false; the flag is passed to
    /// validation and decides whether the field goes into the update request.
    /// </summary>
    public bool IsHostnameFieldSelected { get; set; } = false;

    [CsvField(AllowedValues = "string")]
    public string? Description { get; set; }
    public bool IsDescriptionFieldSelected { get; set; } = false;

    [CsvField(AllowedValues = "string")]
    public string? NTPServerName { get; set; }
    public bool IsNTPServerNameFieldSelected { get; set; } = false;

    [CsvField(AllowedValues = "integer (1-65535)")]
    public int? NTPServerPort { get; set; }
    public bool IsNTPServerPortFieldSelected { get; set; } = false;
    /// <summary>
    /// The lifted comparisons on int? give false when the port is null, so a missing port is
    /// invalid, as is any value outside 1 to 65535; for example 123 passes, while 0 and 65536 fail.
    /// </summary>
    public bool IsNTPServerPortValid => NTPServerPort >= 1
                                          && NTPServerPort <= 65535;
    #endregion

    #region Computed properties
    /// <summary>
    /// Returns true at once when selection is not activated, so with selection off the model always
    /// counts as having something to apply; otherwise at least one of the four flags must be set.
    /// </summary>
    public bool HasAnySelectedField()
       => !IsSelectionActivated
          || IsHostnameFieldSelected
          || IsDescriptionFieldSelected
          || IsNTPServerNameFieldSelected
          || IsNTPServerPortFieldSelected;
    #endregion

    #region Methods
    /// <summary>
    /// Yields results lazily as the caller enumerates, each carrying the field name as its member
    /// so the message can be tied to that field. Each English message is used as the localizer key,
    /// and a null message becomes an empty key.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(IStringLocalizer localize)
    {
        foreach (var validationResult in ValidateRequired(IsHostnameFieldSelected,
                                                          Hostname,
                                                          nameof(Hostname),
                                                          "You must specify a valid hostname",
                                                          (errorMessage, fieldId) => new ValidationResult(localize[errorMessage ?? string.Empty],
                                                                                                          new[] { fieldId })))
        {
            yield return validationResult;
        }
        foreach (var validationResult in ValidateRequired(IsDescriptionFieldSelected,
                                                          Description,
                                                          nameof(Description),
                                                          "You must specify a valid description",
                                                          (errorMessage, fieldId) => new ValidationResult(localize[errorMessage ?? string.Empty],
                                                                                                          new[] { fieldId })))
        {
            yield return validationResult;
        }
        foreach (var validationResult in ValidateRequired(IsNTPServerNameFieldSelected,
                                                          NTPServerName,
                                                          nameof(NTPServerName),
                                                          "You must specify a valid NTP server name",
                                                          (errorMessage, fieldId) => new ValidationResult(localize[errorMessage ?? string.Empty],
                                                                                                          new[] { fieldId })))
        {
            yield return validationResult;
        }
        foreach (var validationResult in ValidateRequired(IsNTPServerNameFieldSelected,
                                                          NTPServerName,
                                                          nameof(NTPServerName),
                                                          "You must specify a valid NTP server name",
                                                          (errorMessage, fieldId) => new ValidationResult(localize[errorMessage ?? string.Empty],
                                                                                                          new[] { fieldId })))
        {
            yield return validationResult;
        }
        // The port goes through the predicate form because its check is the range test in
        // IsNTPServerPortValid rather than a presence test on the value.
        foreach (var validationResult in ValidateWithPredicate(IsNTPServerPortFieldSelected,
                                                               IsNTPServerPortValid,
                                                               nameof(NTPServerPort),
                                                               "You must specify a valid NTP server port",
                                                               (errorMessage, fieldId) => new ValidationResult(localize[errorMessage ?? string.Empty],
                                                                                                               new[] { fieldId })))
        {
            yield return validationResult;
        }

    }
    /// <summary>
    /// Unselected fields are sent as null; the single NTP server name is wrapped in a one-item
    /// collection because the DTO holds a list of names.
    /// </summary>
    public SystemUpdateRequestDTO GetUpdateRequestDTO() => new()
    {
        Hostname = IsHostnameFieldSelected ? Hostname : null,
        Description = IsDescriptionFieldSelected ? Description : null,
        NTPServerNames = IsNTPServerNameFieldSelected ? [ NTPServerName! ] : null,
        NTPServerPort = IsNTPServerPortFieldSelected ? NTPServerPort : null,
    };

    /// <summary>
    /// Copies every field whatever the selection; NTPServerPort!.Value throws
    /// InvalidOperationException when no port is set, so the port must be filled before this is
    /// called.
    /// </summary>
    public CustomizableSystemDataDTO GetCustomizableSystemDataDTO() => new()
    {

        Hostname = Hostname,
        Description = Description,
        NTPServerNames = [ NTPServerName! ],
        NTPServerPort = NTPServerPort!.Value,
    };

    /// <summary>
    /// Only the first NTP server name is kept, and an empty name list gives a null NTPServerName;
    /// all selection flags start false.
    /// </summary>
    public static SystemDataVM MapSystemData(CustomizableSystemDataDTO sd, bool isSelectionActivated) => new()
    {

        IsSelectionActivated = isSelectionActivated,
        Hostname = sd.Hostname,
        Description = sd.Description,
        NTPServerName = sd.NTPServerNames.FirstOrDefault(),
        NTPServerPort = sd.NTPServerPort,
    };
    #endregion
}
