/*
 * Wraps an associated client record and its access point product as one row for the sorting grid.
 * Each SortingGrid attribute gives a column header, and IsVisible = false keeps a value available
 * without showing a column. The Bootstrap classes in ClassThead hide a column below medium
 * screens. Signal state, icon and color are derived through WiFiTools from the current status.
 */
using Allanor.WaveManager.Client.Attributes;

using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;

using Allanor.WaveManager.Client.SelectableItems;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents.ViewModels;

public class AssociatedClientVM : IIsSelectable
{
    private AssociatedClientDTO _model;

    private ProductDTO _productDTO;

    public static explicit operator AssociatedClientDTO(AssociatedClientVM vm)
        => vm._model;

    public AssociatedClientVM(AssociatedClientDTO dto, ProductDTO productDTO)
    {
        _model = dto;
        _productDTO = productDTO;
    }

    [SortingGrid(nameof(IsSelected), IsVisible = false)]
    public bool IsSelected { get; set; }

    [SortingGrid("MAC Address")]
    public string MacAddress => _model.MacAddress; 

    [SortingGrid("Vendor", ClassThead = "d-none d-md-table-cell")]
    public string Vendor => _model.Vendor ?? string.Empty;

    /// <summary>
    /// This and the following status properties read CurrentStatus without a null check, so the
    /// record must carry a status.
    /// </summary>
    [SortingGrid("SnrValue", IsVisible = false)]
    public int SnrValue => _model.CurrentStatus.Snr;

    [SortingGrid("SnrState", IsVisible = false)]
    public ESnrState SnrState => WiFiTools.GetAssociatedClientSnrState(_model.CurrentStatus.ConnectionState, _model.CurrentStatus.Snr);

    [SortingGrid("SnrIcon", IsVisible = false)]
    public string SnrIcon => WiFiTools.GetAssociatedClientSnrIcon(SnrState);

    /// <summary>
    /// The Signal Ratio column holds the color string, not the numeric value.
    /// </summary>
    [SortingGrid("Signal Ratio")]
    public string SnrColor => WiFiTools.GetAssociatedClientSnrColor(SnrState);

    [SortingGrid("SSID", ClassThead = "d-none d-md-table-cell")]
    public string Ssid => _model.CurrentStatus.Ssid;

    [SortingGrid("BSSID", ClassThead = "d-none d-md-table-cell")]
    public string BSsid => _model.CurrentStatus.BSsid;

    [SortingGrid("Channel", ClassThead = "d-none d-md-table-cell")]
    public string Channel => _model.CurrentStatus.Channel.ToString();

    /// <summary>
    /// Times are converted to local time and formatted as year-month-day then time, so their text
    /// order matches chronological order.
    /// </summary>
    [SortingGrid("First Connection", ClassThead = "d-none d-md-table-cell")]
    public string FirstConnectionDateTime_Utc => _model.FirstConnectionDateTime_Utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

    [SortingGrid("Last Connection", ClassThead = "d-none d-md-table-cell")]
    public string LastConnectionDateTime_Utc => _model.CurrentStatus.LastConnectionDateTime_Utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

    [SortingGrid("AP Id", ClassThead = "d-none d-md-table-cell")]
    public string APId => _model.CurrentStatus.ProductId;

    /// <summary>
    /// Empty when no product was matched for the client.
    /// </summary>
    [SortingGrid("AP Hostname")]
    public string APHostname => _productDTO?.Hostname ?? string.Empty;

    [SortingGrid(nameof(FormattedId), IsVisible = false)]
    public string FormattedId => MacAddress;

    [SortingGrid(nameof(Product), IsVisible = false)]
    public ProductDTO Product => _productDTO;
}
