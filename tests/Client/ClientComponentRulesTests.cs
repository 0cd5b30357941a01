using System.Reflection;
using Allanor.WaveManager.Client.Components.FilterComponents.FilterEventArgs;
using Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.ProductViewComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Client.Components.UpdateComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DeploymentManagers;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.LocalStorage;
using Blazored.Modal;
using Blazored.Toast;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Xunit;

namespace Allanor.WaveManager.Tests.Client;

/// <summary>
/// Rules of the client's shared components that run without a browser: the search bar's stored
/// filters, the broker port form of several products, the bulk network interface update, the
/// order of the update form's rows.
/// </summary>
public class ClientComponentRulesTests
{
    [Fact]
    public async Task ProductSearch_FiltersRemovedFromStorage_AreDroppedWhenTheDisplayFiltersChange()
    {
        var signalManager = new SignalManager(null);
        var services = new ServiceCollection().AddLocalization().AddLogging().AddBlazoredLocalStorage()
            .AddSingleton<IJSRuntime, BrowserStorage>().AddSingleton<LocalStoreService>().AddSingleton(signalManager)
            .AddSingleton<IDeploymentManager, LocalDeploymentManager>().BuildServiceProvider();
        var localStore = services.GetRequiredService<LocalStoreService>();
        await localStore.AddDisplayFilterAsync(nameof(ProductIdFilterTag), "AB12");
        List<(string, string)> applied = null;
        var onFilterChanged = EventCallback.Factory.Create<FilterChangedEventArgs>(new object(),
            (FilterChangedEventArgs e) => applied = e.CurrentFilterTags.Select(t => (t.TagId, t.Value)).ToList());
        await using var renderer = new HtmlRenderer(services, services.GetRequiredService<ILoggerFactory>());

        await renderer.Dispatcher.InvokeAsync(() => renderer.RenderComponentAsync<ProductSearchComponent>(
            ParameterView.FromDictionary(new Dictionary<string, object> { ["OnFilterChanged"] = onFilterChanged })));
        var restored = applied;
        // A dashboard chart replaces the stored filters with its own, then signals the change.
        await localStore.RemoveDisplayFiltersAsync();
        await localStore.AddDisplayFilterAsync(nameof(ProductStateFilterTag), "3");
        await renderer.Dispatcher.InvokeAsync(() => signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal()));

        Assert.Equal([(nameof(ProductIdFilterTag), "AB12")], restored);
        Assert.Equal([(nameof(ProductStateFilterTag), "3")], applied);
    }

    [Fact]
    public async Task BrokerPortForm_SavedUntouchedForSeveralProducts_KeepsEachProductsOwnSettings()
    {
        var products = new List<ProductAssociationVM>
        {
            new() { Id = "P1", ListeningInterfaceIPAddress = "127.0.0.10", BrokerPort = 1883, FileTransferPort = 2121 },
            new() { Id = "P2", ListeningInterfaceIPAddress = "127.0.0.11", BrokerPort = 1884, FileTransferPort = 2122 }
        };
        List<ProductAssociationVM> saved = null;
        var form = new IPv4AddressBrokerPortInputComponent
        {
            Products = products,
            OnProductsUpdated = EventCallback.Factory.Create<List<ProductAssociationVM>>(new object(), (List<ProductAssociationVM> p) => saved = p)
        };

        // The form's save button.
        await (Task)typeof(IPv4AddressBrokerPortInputComponent).GetMethod("ModifyAsync", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, null)!;

        Assert.Equal([("127.0.0.10", 1883, 2121), ("127.0.0.11", 1884, 2122)],
            saved.Select(p => (p.ListeningInterfaceIPAddress, p.BrokerPort, p.FileTransferPort)));
    }

    [Fact]
    public void NetworkInterfaceBulkUpdate_WithTheAddressGroupLeftEmpty_BuildsTheRequestOfEveryDevice()
    {
        var data = new NetworkInterfaceDataVM { IsSelectionActivated = true, AreIPv4AddressFieldsSelected = true, IPv4Mask = "255.255.255.0" };

        var requests = Enumerable.Range(0, 3).Select(deviceIndex => data.GetUpdateRequestDTO(deviceIndex)).ToList();

        Assert.All(requests, request => Assert.Equal("255.255.255.0", request.IPv4Addresses.Single().IPv4Mask));
    }

    [Fact]
    public async Task UpdateFormRows_ARowDraggedOntoTheRowBelow_TakesItsPlace()
    {
        var services = new ServiceCollection().AddLocalization().AddLogging().AddBlazoredToast().AddBlazoredModal()
            .AddSingleton<IJSRuntime, BrowserStorage>().AddSingleton<IHttpClientFactory, NoServer>().AddSingleton(new SignalManager(null))
            .AddSingleton<IDeploymentManager, LocalDeploymentManager>().AddSingleton<ClientSettingService>().AddSingleton<UpdateService>()
            .AddSingleton<NetworkInterfaceUpdateService>().AddSingleton<NetworkInterfaceService>().BuildServiceProvider();
        await using var renderer = new HtmlRenderer(services, services.GetRequiredService<ILoggerFactory>());
        SortableNetworkInterfaceUpdateComponent form = null;

        await renderer.Dispatcher.InvokeAsync(() => renderer.RenderComponentAsync<SortableNetworkInterfaceUpdateComponent>(ParameterView.FromDictionary(new Dictionary<string, object>
        {
            [nameof(NetworkInterfaceUpdateComponent.Products)] = new[] { "P1", "P2", "P3" }.Select(id => new ProductDTO { Id = id, CurrentStatus = new ProductStatusDTO { ProductId = id } }).ToArray(),
            [nameof(SortableNetworkInterfaceUpdateComponent.Shown)] = (Action<SortableNetworkInterfaceUpdateComponent>)(shown => form = shown)
        })));
        await renderer.Dispatcher.InvokeAsync(() => form.Drag(0, 1));

        Assert.Equal(["P2", "P1", "P3"], form.ProductIds);
    }

    /// <summary>
    /// The network interface update form, whose rows are dragged as the rows' drag start and drop
    /// events do it.
    /// </summary>
    private class SortableNetworkInterfaceUpdateComponent : NetworkInterfaceUpdateComponent
    {
        [Parameter] public Action<SortableNetworkInterfaceUpdateComponent> Shown { get; set; }

        public IEnumerable<string> ProductIds => _productUpdateVMs.Select(p => p.ProductId);

        protected override void OnInitialized()
        {
            base.OnInitialized();
            Shown(this);
        }

        public void Drag(int from, int to)
        {
            OnItemDragStart(new DragEventArgs(), _productUpdateVMs[from]);
            OnContainerDrop(new DragEventArgs(), _productUpdateVMs[to]);
        }
    }

    /// <summary>
    /// A server that answers every request with 404.
    /// </summary>
    private class NoServer : HttpMessageHandler, IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(this, false) { BaseAddress = new Uri("http://127.0.0.1/") };

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.NotFound));
    }

    /// <summary>
    /// The browser's localStorage, as the local storage package reaches it through JS interop.
    /// </summary>
    private class BrowserStorage : IJSRuntime
    {
        private readonly Dictionary<string, string> _items = new();

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args)
        {
            object result = identifier switch
            {
                "localStorage.setItem" => _items[(string)args[0]] = (string)args[1],
                "localStorage.getItem" => _items.GetValueOrDefault((string)args[0]),
                "localStorage.hasOwnProperty" => _items.ContainsKey((string)args[0]),
                "localStorage.removeItem" => _items.Remove((string)args[0]),
                _ => throw new InvalidOperationException(identifier)
            };
            return new ValueTask<TValue>(result is TValue value ? value : default!);
        }
    }
}
