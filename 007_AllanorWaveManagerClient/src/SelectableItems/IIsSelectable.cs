/*
 * An item that carries a settable selection flag and a formatted identifier.
 */
namespace Allanor.WaveManager.Client.SelectableItems;

public interface IIsSelectable
{
    bool IsSelected { get; set; }
    string FormattedId { get; }
}
