/*
 * Wraps a LicenseLogDTO as a display row, turning its fields into strings for a sorting grid whose
 * captions come from SortingGrid attributes.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;

public class LicenseLogVM
{
    private LicenseLogDTO _model;

    /// <summary>
    /// Explicit cast back to the DTO, returning the held reference instead of building a new one.
    /// </summary>
    static public explicit operator LicenseLogDTO(LicenseLogVM vm) => vm._model; 

    public LicenseLogVM(LicenseLogDTO l)
    {
        _model = l;
    }

    [SortingGrid("IsSelected", IsVisible = false)]
    public bool IsSelected { get; set; }

    [SortingGrid("DateTime")]
    public string DateTime => _model.CreationDateTime_Utc.ToLocalTime().ToString();

    [SortingGrid("Operation", ClassThead = "d-none d-xl-table-cell align-self-center")]
    public string Operation => _model.Operation.GetDescription();

    [SortingGrid("Description")]
    public string Description => _model.Description;

    [SortingGrid("UserName", ClassThead = "d-none d-xl-table-cell align-self-center")]
    public string UserName => _model.UserName ?? string.Empty;
}
