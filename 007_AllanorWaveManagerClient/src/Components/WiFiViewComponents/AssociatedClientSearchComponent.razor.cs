/*
 * Sets up the search bar of the associated client grid with the filter tags it can offer.
 * OnInitialized fills the base class's tag list and picks the MAC address tag as the default. It
 * then loads stored filters before the base initialization runs. GetFilterTagPath returns the
 * namespace that holds these tag classes.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;
using Allanor.WaveManager.Client.Components.SearchComponents;
using Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags;
using Allanor.WaveManager.Client.Components.WiFiViewComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents;

public class AssociatedClientSearchComponent : SearchComponent
{
    [Inject]
    private IStringLocalizer<AssociatedClientSearchComponent> _localize { get; set; }

    protected override void OnInitialized()
    {
        _filterTags.AddRange(
        [
            new AssociatedClientMacAddressFilterTag(string.Empty),
            new AssociatedClientVendorFilterTag(string.Empty),
            new AssociatedClientStateFilterTag(((int)EConnectionState.NotConnected).ToString()) { HasEnumFixedValue = true },
            new AssociatedClientSsidFilterTag(string.Empty),
            new AssociatedClientBSsidFilterTag(string.Empty),
            new AssociatedClientChannelFilterTag(string.Empty),
            new AssociatedClientAPIdFilterTag(string.Empty),
            new AssociatedClientAPHostnameFilterTag(string.Empty)
        ]);

        _currentFilterTag = new AssociatedClientMacAddressFilterTag(string.Empty);

        LoadStoredDisplayFilters();

        base.OnInitialized();
    }

    protected override string GetFilterTagPath()
        => "Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags";
}
