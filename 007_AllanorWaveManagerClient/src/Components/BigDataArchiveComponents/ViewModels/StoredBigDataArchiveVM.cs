/*
 * Wraps an archive DTO as a selectable, sortable grid row. Each SortingGrid attribute labels a
 * column, and hidden columns keep raw UTC values beside the visible local-time strings.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.BigDataArchives;
using Allanor.WaveManager.Shared.Tools;

namespace Allanor.WaveManager.Client.Components.BigDataArchiveComponents.ViewModels;
public class StoredBigDataArchiveVM(BigDataArchiveDTO d) : IIsSelectable
{
    private BigDataArchiveDTO _model = d;

    [SortingGrid("IsSelected", IsVisible = false)]
    public bool IsSelected { get; set; }
    [SortingGrid("File Size")]
    public string FormattedFileSize => SizeTools.GetFormatttedSize(_model.FileSize_B);
    [SortingGrid("Creation Date", ClassThead = "d-none d-md-table-cell align-self-center")]
    public string CreationDateTimeDescription => _model.CreationDateTime_Utc.ToLocalTime().ToString();
    [SortingGrid("Creation Date UTC", IsVisible = false)]
    public DateTime CreationDateTime_Utc => _model.CreationDateTime_Utc;
    [SortingGrid("From Date")]
    public string FromDateTimeDescription => _model.FromDateTime_Utc.ToLocalTime().ToString();
    [SortingGrid("From Date UTC", IsVisible = false)]
    public DateTime FromDateTime_Utc => _model.FromDateTime_Utc;
    [SortingGrid("To Date")]
    public string ToDateTimeDescription => _model.ToDateTime_Utc.ToLocalTime().ToString();
    [SortingGrid("To Date UTC", IsVisible = false)]
    public DateTime ToDateTime_Utc => _model.ToDateTime_Utc;
    /// <summary>
    /// The "Actions" column binds to the Id, so row actions can find the archive; it cannot be
    /// sorted.
    /// </summary>
    [SortingGrid("Actions", AllowSort = false)]
    public int Id => _model.Id;
    [SortingGrid("Description", IsVisible = false)]
    public string? Description { get; set; }
    [SortingGrid("FormattedId", IsVisible = false)]
    public string? FormattedId => _model.Id.ToString();

}
