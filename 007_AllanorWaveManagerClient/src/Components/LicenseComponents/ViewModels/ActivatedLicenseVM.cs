/*
 * Wraps an ActivatedLicenseDTO as a read-only grid row. SortingGrid attributes give each column
 * its caption, and IsSelected is a hidden column. The code comes from the DTO's Id. Activation
 * time is converted from UTC to local time, and its header is hidden below the xl breakpoint.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Shared.DTO.Licenses;

namespace Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;

public class ActivatedLicenseVM
{
    private ActivatedLicenseDTO _model;
    public ActivatedLicenseVM(ActivatedLicenseDTO l)
    {
        _model = l;
    }

    [SortingGrid("IsSelected", IsVisible = false)]
    public bool IsSelected { get; set; }

    [SortingGrid("Code")]
    public string Code => _model.Id;

    [SortingGrid("Number")]
    public int Number => _model.Number;

    [SortingGrid("Activation Date", ClassThead = "d-none d-xl-table-cell align-self-center")]
    public DateTime? ActivationDateTime_Utc => _model.ActivationDateTime_Utc.ToLocalTime();
}
