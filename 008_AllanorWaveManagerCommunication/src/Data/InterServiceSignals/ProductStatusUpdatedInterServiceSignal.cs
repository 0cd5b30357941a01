/*
 * Sends a batch of product statuses; each item holds a product id, its license level and the
 * status object, and the list itself may be null. GetId returns the runtime class name.
 */
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class ProductStatusInterServiceSignalItem
{
    public string? ProductId { get; set; }

    public ELicenseLevel ProductLicenseLevel { get; set; }

    public ProductStatus? Status { get; set; }
}

public class ProductStatusUpdatedInterServiceSignal : IInterServiceSignal
{
    #region Public properties

    public List<ProductStatusInterServiceSignalItem>? Statuses { get; set; }

    #endregion
    
    #region Implementation of IInterServiceSignal

    public string GetId()
    {
        return GetType().Name;
    }

    #endregion
}
