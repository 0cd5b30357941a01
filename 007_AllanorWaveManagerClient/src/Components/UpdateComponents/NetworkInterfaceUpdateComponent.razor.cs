/*
 * Builds a network-interface update form for one or more products and sends the resulting update
 * requests. On initialization it fetches each product's interfaces, fills the filter's choice
 * lists with distinct labels, states, IP modes and first IPv4/IPv6 addresses, and preselects the
 * first entry of each list. When exactly one product is involved, it then copies the interface
 * matching the preselected label into the form data. SendUpdateRequests maps each selected product
 * to request data and posts the map together with the filter fields, joined by And.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.UpdateComponents;

public partial class NetworkInterfaceUpdateComponent : BaseSortableUpdateComponent
{
    [Inject] private NetworkInterfaceUpdateService _networkInterfaceUpdateService { get; set; } = null!;

    [Inject] private NetworkInterfaceService _networkInterfaceService { get; set; } = null!;

    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    private NetworkInterfaceUpdateVM _networkInterfaceUpdateVM = null!;
    public const string UnitaryNetworkInterfaceId = "UnitaryNetworkInterfaceId";


    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        _networkInterfaceUpdateVM = new NetworkInterfaceUpdateVM( _localize );
        // The EditContext is bound to this new view model instance, so it has to be created after
        // the assignment above.
        _editContext = new EditContext(_networkInterfaceUpdateVM);

        //Gets existing NetworkInterface for selected products
        List<NetworkInterfaceDTO> selectProductNetworkInterfaces = new();

        IEnumerable<string> productsIds = _productUpdateVMs.Select(p => p.ProductId);
        // Each product is fetched in turn, awaiting one call before the next, and all results go
        // into one list. Repeats across products are collapsed only by the Distinct calls below.
        foreach( string productId in productsIds ) {
            selectProductNetworkInterfaces.AddRange( await _networkInterfaceService.GetFilteredProductItemsAPI(productId) );
        }

        _networkInterfaceUpdateVM.Filter.LabelFilterEntries = selectProductNetworkInterfaces.Select(ni => ni.Label).Distinct().ToList();
        // When the selected devices report no interfaces at all, the entry list is empty and the
        // default value is used. The same holds for the state and IP mode defaults below.
        _networkInterfaceUpdateVM.Filter.Label = _networkInterfaceUpdateVM.Filter.LabelFilterEntries.FirstOrDefault() ?? string.Empty;

        _networkInterfaceUpdateVM.Filter.StateFilterEntries = selectProductNetworkInterfaces.Select(ni => ni.State).Distinct().ToList();
        _networkInterfaceUpdateVM.Filter.State = _networkInterfaceUpdateVM.Filter.StateFilterEntries.FirstOrDefault();

        _networkInterfaceUpdateVM.Filter.IPModeFilterEntries = selectProductNetworkInterfaces
            .Select(ni => IPModeFactory.GetIPMode(ni.IPv4Mode, ni.IPv6Mode)).Distinct().ToList();
        _networkInterfaceUpdateVM.Filter.IPMode = _networkInterfaceUpdateVM.Filter.IPModeFilterEntries.FirstOrDefault();

        _networkInterfaceUpdateVM.Filter.IPv4AddressFilterEntries = 
            selectProductNetworkInterfaces.Select(ni => ni.CurrentStatus?.IPv4Addresses.FirstOrDefault()?.IPv4Address ?? string.Empty).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
        _networkInterfaceUpdateVM.Filter.IPv4Address = _networkInterfaceUpdateVM.Filter.IPv4AddressFilterEntries.FirstOrDefault() ?? string.Empty;

        _networkInterfaceUpdateVM.Filter.IPv6AddressFilterEntries = selectProductNetworkInterfaces
            .Select(ni => ni.CurrentStatus?.IPv6Addresses.FirstOrDefault()?.IPv6Address ?? string.Empty).Where( s => !string.IsNullOrEmpty(s)).Distinct().ToList();
        _networkInterfaceUpdateVM.Filter.IPv6Address = _networkInterfaceUpdateVM.Filter.IPv6AddressFilterEntries.FirstOrDefault() ?? string.Empty;
        
        // InitializeData matches on Filter.Label, so it must run after the label is preselected
        // above.
        await InitializeData();
    }

    private async Task InitializeData() {

        // Data is prefilled only for a single product. With several products, Data keeps the
        // values the view model starts with.
        if( _productUpdateVMs.Count == 1 ) {
            var productUpdateVM = _productUpdateVMs.First();
            NetworkInterfaceDTO[] networkInterfaceDTOs = await _networkInterfaceService.GetFilteredProductItemsAPI( productUpdateVM.ProductId );
            // The match is on label only. If several interfaces share the label, the first one
            // returned is used, and if none matches, nothing is copied.
            NetworkInterfaceDTO? networkInterfaceDTO = networkInterfaceDTOs.Where( n => n.Label == _networkInterfaceUpdateVM!.Filter.Label ).FirstOrDefault();

            if( networkInterfaceDTO is not null ) {
                _ = ( _networkInterfaceUpdateVM!.Data.State = networkInterfaceDTO.State );
                _ = ( _networkInterfaceUpdateVM!.Data.Label = networkInterfaceDTO.Label );

                _ = ( _networkInterfaceUpdateVM!.Data.IPMode = IPModeFactory.GetIPMode( networkInterfaceDTO.IPv4Mode, networkInterfaceDTO.IPv6Mode ) );
                // Addresses, mask, prefix length and gateways are copied only in Static mode; they
                // may still be null when the status or its address list gives no entry.
                if( _networkInterfaceUpdateVM!.Data.IPMode == EIPMode.Static ) {

                    var ipv4Address = networkInterfaceDTO!.CurrentStatus?.IPv4Addresses.FirstOrDefault();
                    _ = ( _networkInterfaceUpdateVM!.Data.IPv4Address = ipv4Address?.IPv4Address );
                    _ = ( _networkInterfaceUpdateVM!.Data.IPv4Mask = ipv4Address?.IPv4Mask );
                    _ = ( _networkInterfaceUpdateVM!.Data.IPv4Gateway = networkInterfaceDTO!.CurrentStatus?.IPv4Gateway );

                    var ipv6Address = networkInterfaceDTO!.CurrentStatus?.IPv6Addresses.FirstOrDefault();
                    _ = ( _networkInterfaceUpdateVM!.Data.IPv6Address = ipv6Address?.IPv6Address );
                    _ = ( _networkInterfaceUpdateVM!.Data.IPv6PrefixLength = ipv6Address?.IPv6PrefixLength );
                    _ = ( _networkInterfaceUpdateVM!.Data.IPv6Gateway = networkInterfaceDTO!.CurrentStatus?.IPv6Gateway );
                }
            }
        }
    }

    public override async Task SendUpdateRequests()
    {
        // The index counts only selected products, because Select runs after Where. For example,
        // if A is unselected and B and C are selected, B gets 0 and C gets 1. ToDictionary throws
        // if two selected entries share a ProductId.
        Dictionary<string, NetworkInterfaceUpdateRequestDTO> productDatas =
            _productUpdateVMs.ToList().Where( p => p.IsSelected ).Select((productUpdate, index) => new { productId = productUpdate.ProductId, productUpdateRequestData = _networkInterfaceUpdateVM!.Data.GetUpdateRequestDTO(index)}).
                ToDictionary(x => x.productId, x => x.productUpdateRequestData);

        // A set PredictedDateTime is converted to UTC, and a null one stays null.
        MultipleFilteredNetworkInterfaceUpdateRequestDTO requestDTO = new MultipleFilteredNetworkInterfaceUpdateRequestDTO() {
            ProductId2Datas = productDatas,
            PredictedDateTime_Utc = _networkInterfaceUpdateVM!.PredictedDateTime?.ToUniversalTime(),
            Filters = _networkInterfaceUpdateVM!.Filter.GetFilterFields(),
            FilterLogicalOperator = EUpdateFilterLogicalOperator.And
        };  

        // The service's creation response is passed to the base class's HandleCreationResponses.
        HandleCreationResponses( await _networkInterfaceUpdateService.CreateNetworkInterfaceUpdatesAPI( requestDTO )  );
    }
}
