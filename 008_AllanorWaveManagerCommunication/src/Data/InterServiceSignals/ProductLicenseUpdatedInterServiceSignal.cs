/*
 * Carries a product id and that product's license object, either of which may be null; GetId
 * returns the runtime class name.
 */
using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class ProductLicenseUpdatedInterServiceSignal : IInterServiceSignal
{
    #region Public properties

    public string? ProductId { get; set; }

    public ProductLicense? License { get; set; }

    #endregion

    #region Implementation of IInterServiceSignal

    public string GetId()
    {
        return GetType().Name;
    }

    #endregion
}
