using Allanor.WaveManager.Client.SortableItems;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;

namespace Allanor.WaveManager.Client.Helpers;

/// <summary>
/// Helper class for sorting of grid items
/// </summary>
public class SortingGridHelper
{
    /// <summary>
    /// Sorts a collection of elements with an ip address property by their ip address
    /// </summary>
    /// <param name="isSortedAscending">The flag that indicates ascending or descending sort order</param>
    /// <param name="items">The collection of elements to sort</param>
    /// <returns>A new sorted collection</returns>
    public static IEnumerable<IHasIp> SortByIp(bool isSortedAscending, IEnumerable<IHasIp> items)
    {
        IEnumerable<IHasIp> sortedItems;

        if (!isSortedAscending)
        {
            // The result is a deferred LINQ query, so items are only enumerated and keys only
            // computed when the caller enumerates the returned sequence.
            sortedItems = items.OrderBy(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress) ? (s.IPAddress.Split('.').Count() > 0 ? s.IPAddress.Split('.')[0].ToInt32() : 0) : 0)
                .ThenBy(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress) ? (s.IPAddress.Split('.').Count() > 1 ? s.IPAddress.Split('.')[1].ToInt32() : 0) : 0)
                .ThenBy(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress) ? (s.IPAddress.Split('.').Count() > 2 ? s.IPAddress.Split('.')[2].ToInt32() : 0) : 0)
                .ThenBy(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress) ? (s.IPAddress.Split('.').Count() > 3 ? s.IPAddress.Split('.')[3].ToInt32() : 0) : 0);
        }
        else
        {
            sortedItems = items.OrderByDescending(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress) ? (s.IPAddress.Split('.').Count() > 0 ? s.IPAddress.Split('.')[0].ToInt32() : 0) : 0)
                .ThenByDescending(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress) ? (s.IPAddress.Split('.').Count() > 1 ? s.IPAddress.Split('.')[1].ToInt32() : 0) : 0)
                .ThenByDescending(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress) ? (s.IPAddress.Split('.').Count() > 2 ? s.IPAddress.Split('.')[2].ToInt32() : 0) : 0)
                .ThenByDescending(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress) ? (s.IPAddress.Split('.').Count() > 3 ? s.IPAddress.Split('.')[3].ToInt32() : 0) : 0);
        }

        // The order of ties within equal keys follows the input order, because OrderBy and ThenBy
        // are stable sorts.
        return sortedItems;
    }

    /// /// <summary>
    /// Sorts a collection of elements with a version string property by their version string
    /// </summary>
    /// <param name="isSortedAscending">The flag that indicates ascending or descending sort order</param>
    /// <param name="items">The collection of elements to sort</param>
    /// <returns>A new sorted collection</returns>
    public static IEnumerable<IHasVersion> SortByVersion(bool isSortedAscending, IEnumerable<IHasVersion> items)
    {
        // The first three dot-separated parts are compared as numbers, so 1.2.10 sorts after
        // 1.2.9. The fourth part is compared as a string. Missing parts count as 0 or "", and a
        // null or empty version counts as 0.0.0 with an empty fourth part.
        IEnumerable<IHasVersion> sortedItems;

        if (!isSortedAscending)
        {
            // Only the first four parts take part in the comparison. Anything after a fourth dot
            // is ignored.
            sortedItems = items.OrderBy(s => string.IsNullOrEmpty(s.Version) ? 0 : (s.Version.Split('.').Count() > 0 ? s.Version.Split('.')[0].ToInt32() : 0))
                .ThenBy(s => string.IsNullOrEmpty(s.Version) ? 0 : (s.Version.Split('.').Count() > 1 ? s.Version.Split('.')[1].ToInt32() : 0))
                .ThenBy(s => string.IsNullOrEmpty(s.Version) ? 0 : (s.Version.Split('.').Count() > 2 ? s.Version.Split('.')[2].ToInt32() : 0))
                .ThenBy(s => string.IsNullOrEmpty(s.Version) ? "" : (s.Version.Split('.').Count() > 3 ? s.Version.Split('.')[3] : ""));
        }
        else
        {
            sortedItems = items.OrderByDescending(s => string.IsNullOrEmpty(s.Version) ? 0 : (s.Version.Split('.').Count() > 0 ? s.Version.Split('.')[0].ToInt32() : 0))
                .ThenByDescending(s => string.IsNullOrEmpty(s.Version) ? 0 : (s.Version.Split('.').Count() > 1 ? s.Version.Split('.')[1].ToInt32() : 0))
                .ThenByDescending(s => string.IsNullOrEmpty(s.Version) ? 0 : (s.Version.Split('.').Count() > 2 ? s.Version.Split('.')[2].ToInt32() : 0))
                .ThenByDescending(s => string.IsNullOrEmpty(s.Version) ? "" : (s.Version.Split('.').Count() > 3 ? s.Version.Split('.')[3] : ""));
        }

        return sortedItems;
    }

    /// /// <summary>
    /// Sorts a collection of elements with a firmware property by their firmware
    /// </summary>
    /// <param name="isSortedAscending">The flag that indicates ascending or descending sort order</param>
    /// <param name="items">The collection of elements to sort</param>
    /// <returns>A new sorted collection</returns>
    public static IEnumerable<IHasFirmware> SortByFirmware(bool isSortedAscending, IEnumerable<IHasFirmware> items)
    {
        // The first two parts of the firmware id are compared as strings and the third as a
        // number. For example, "a.b.9" sorts before "a.b.10". An id that is null or empty counts
        // as "" and "" and 0.
        IEnumerable<IHasFirmware> sortedItems;

        if (!isSortedAscending)
        {
            sortedItems = items.OrderBy(s => string.IsNullOrEmpty(s.FirmwareId) ? "" : (s.FirmwareId.Split('.').Count() > 0 ? s.FirmwareId.Split('.')[0] : ""))
                .ThenBy(s => string.IsNullOrEmpty(s.FirmwareId) ? "" : (s.FirmwareId.Split('.').Count() > 1 ? s.FirmwareId.Split('.')[1] : ""))
                .ThenBy(s => string.IsNullOrEmpty(s.FirmwareId) ? 0 : (s.FirmwareId.Split('.').Count() > 2 ? s.FirmwareId.Split('.')[2].ToInt32() : 0));
        }
        else
        {
            sortedItems = items.OrderByDescending(s => string.IsNullOrEmpty(s.FirmwareId) ? "" : (s.FirmwareId.Split('.').Count() > 0 ? s.FirmwareId.Split('.')[0] : ""))
                .ThenByDescending(s => string.IsNullOrEmpty(s.FirmwareId) ? "" : (s.FirmwareId.Split('.').Count() > 1 ? s.FirmwareId.Split('.')[1] : ""))
                .ThenByDescending(s => string.IsNullOrEmpty(s.FirmwareId) ? 0 : (s.FirmwareId.Split('.').Count() > 2 ? s.FirmwareId.Split('.')[2].ToInt32() : 0));
        }

        return sortedItems;
    }
}
