/*
 * Re-exposes four already formatted strings from a LicenseLogVM, each tagged with a Description
 * attribute as its caption. IsSelected from the wrapped row is not carried over, so only date,
 * operation, description and user name are exposed.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.Extensions;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;

public class ExportedLicenseLogVM
{
    private LicenseLogVM _model;

    public ExportedLicenseLogVM(LicenseLogVM l)
    {
        _model = l;
    }

    [Description("Date and time")]
    public string DateTime => _model.DateTime;

    [Description("Operation")]
    public string Operation => _model.Operation;

    [Description("Description")]
    public string Description => _model.Description;

    [Description("UserName")]
    public string UserName => _model.UserName;
}
