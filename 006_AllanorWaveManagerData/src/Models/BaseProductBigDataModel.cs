/*
 * Adds UTC reception and production timestamps and a product identifier on top of
 * BaseBigDataModel.
 */
namespace Allanor.WaveManager.Data.Models;

public abstract class BaseProductBigDataModel : BaseBigDataModel
{
    public DateTime ReceptionDateTime_Utc { get; set; }
    public DateTime ProductionDateTime_Utc { get; set; }

    public string ProductId { get; set; }
}
