/*
 * Holds the default axis settings for each chart metric, mostly grouped as padding, minimum,
 * maximum and tick amount. Also holds the request and item shapes the trace components pass
 * between their loading steps.
 */
namespace Allanor.WaveManager.Client.Components.ChartComponents;

public static class TraceConstants
{
    public const string DEFAULT_PRODUCT_DESCRIPTION = "User-definable";
    public const string TRANSITION_OPACITY = "70";
    
    /// <summary>
    /// These are mutable static fields rather than constants. TICK_AMOUNT_ASSOCIATED_CLIENTS_VALUE
    /// and TICK_AMOUNT_SIM_VALUE copy this value once at type initialization, so changing it later
    /// does not update them.
    /// </summary>
    public static int TICK_AMOUNT_AUTOMATIC_VALUE = 0;
    
    public static decimal PADDING_DATA_VOLUME_VALUE = 10;
    public static decimal MINIMUM_DATA_VOLUME_VALUE = 0;
    public static decimal MAXIMUM_DATA_VOLUME_VALUE = 100;
    public static int TICK_AMOUNT_DATA_VOLUME_VALUE = 5;
    public static int NOT_VALID_THRESHOLD_DATA_VOLUME_VALUE = 48000;
    
    public static decimal PADDING_RSSI_VALUE = 5;
    public static decimal MINIMUM_RSSI_VALUE = -110;
    public static decimal MAXIMUM_RSSI_VALUE = 0;
    public static int TICK_AMOUNT_RSSI_VALUE = 5;
    
    public static decimal PADDING_RSRP_VALUE = 5;
    public static decimal MINIMUM_RSRP_VALUE = -125;
    public static decimal MAXIMUM_RSRP_VALUE = 0;
    public static int TICK_AMOUNT_RSRP_VALUE = 5;
    
    public static decimal PADDING_RSRQ_VALUE = 5;
    public static decimal MINIMUM_RSRQ_VALUE = -20;
    public static decimal MAXIMUM_RSRQ_VALUE = 0;
    public static int TICK_AMOUNT_RSRQ_VALUE = 5;
    
    public static decimal PADDING_SINR_VALUE = 5;
    public static decimal MINIMUM_SINR_VALUE = -10;
    public static decimal MAXIMUM_SINR_VALUE = 100;
    public static int TICK_AMOUNT_SINR_VALUE = 5;
    
    public static decimal PADDING_ASSOCIATED_CLIENTS_VALUE = 5;
    public static decimal MINIMUM_ASSOCIATED_CLIENTS_VALUE = 0;
    public static decimal MAXIMUM_ASSOCIATED_CLIENTS_VALUE = 20;
    public static int TICK_AMOUNT_ASSOCIATED_CLIENTS_VALUE = TICK_AMOUNT_AUTOMATIC_VALUE;
    
    /// <summary>
    /// The SIM group has no padding entry; its 0 to 3 range leaves one unit around the values 1 and
    /// 2.
    /// </summary>
    public static decimal MINIMUM_SIM_VALUE = 0;
    public static decimal MAXIMUM_SIM_VALUE = 3;
    public static int TICK_AMOUNT_SIM_VALUE = TICK_AMOUNT_AUTOMATIC_VALUE;

    public static decimal PADDING_BANDWIDTH_SPEED_VALUE = 5;
    public static decimal MINIMUM_BANDWIDTH_SPEED_VALUE = 0;
    public static decimal MAXIMUM_BANDWIDTH_SPEED_VALUE = 50;
    public static int TICK_AMOUNT_BANDWIDTH_SPEED_VALUE = 5;

    public static decimal PADDING_BANDWIDTH_PACKETS_VALUE = 10;
    public static decimal MINIMUM_BANDWIDTH_PACKETS_VALUE = 0;
    public static decimal MAXIMUM_BANDWIDTH_PACKETS_VALUE = 100;
    public static int TICK_AMOUNT_BANDWIDTH_PACKETS_VALUE = 5;
}

/// <summary>
/// Pairs an item with an optional date window; the cellular trace components copy DateFrom and
/// DateTo into the UTC bounds of the record request.
/// </summary>
public class TraceInvolvedItemRecordRequest
{
    public TraceInvolvedItem TraceInvolvedItem { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}
/// <summary>
/// The cellular trace components set only ProductItemType and ProductItemId, leaving
/// ProductItemDescription null.
/// </summary>
public class TraceInvolvedItem
{
    public Allanor.WaveManager.Shared.Enums.EProductItemType ProductItemType { get; set; }
    public int ProductItemId { get; set; } 
    public string ProductItemDescription { get; set; } 
}
