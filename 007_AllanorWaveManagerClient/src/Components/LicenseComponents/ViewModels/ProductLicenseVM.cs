/*
 * Adapts a ProductLicenseDTO into a table row. The id, the level description, and the display
 * strings and icons for level, expiration and automatic renewal are computed from the DTO on each
 * read, through GetDescription and LicenseTools. IsSelected and Result are plain settable state
 * kept on the row itself, and Result is null until set.
 */
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;

public class ProductLicenseVM
{
    private ProductLicenseDTO _model;

    public ProductLicenseVM(ProductLicenseDTO l)
    {
        _model = l;
    }

    public bool IsSelected { get; set; }

    public string ProductId => _model.Id;

    public string Level => _model.Level.GetDescription();

    public string LevelIcon => LicenseTools.GetLicenseLevelIcon(_model.Level);

    public string ExpirationDateTime => LicenseTools.GetLicenseExpirationDateTimeDescription(_model.ExpirationDateTime_Utc);

    public string ExpirationDateTimeIcon => LicenseTools.GetLicenseExpirationDateTimeIcon(_model.ExpirationDateTime_Utc);

    public string AutomaticRenewalState => LicenseTools.GetAutomaticLicenseRenwalStateDescription(_model.IsAutomaticRenewalEnabled);

    public string AutomaticRenewalStateIcon => LicenseTools.GetAutomaticLicenseRenwalStateIcon(_model.IsAutomaticRenewalEnabled);

    public string? Result { get; set; }
}
