// stand-in for Blazored.Modal: the host that renders every modal shown through IModalService.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazored.Modal;

public class BlazoredModal : ComponentBase, IDisposable
{
    private readonly List<ModalReference> _shown = new();

    [Inject] private IModalService ModalService { get; set; }

    [Inject] private NavigationManager Navigation { get; set; }

    // Set when a CascadingBlazoredModal above already hosts the modals; this one then stays idle.
    [CascadingParameter] private CascadingBlazoredModal OuterHost { get; set; }

    private ModalService Service => (ModalService)ModalService;

    protected override void OnInitialized()
    {
        if (OuterHost != null)
            return;
        Service.Shown += OnShown;
        Service.Closed += OnClosed;
        Navigation.LocationChanged += OnLocationChanged;
    }

    // Modals belong to the page they were shown on: a navigation cancels them.
    private void OnLocationChanged(object sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
    {
        foreach (var reference in _shown.ToList())
            reference.Close(ModalResult.Cancel());
    }

    private void OnShown(ModalReference reference)
    {
        _shown.Add(reference);
        InvokeAsync(StateHasChanged);
    }

    private void OnClosed(ModalReference reference)
    {
        _shown.Remove(reference);
        InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        foreach (var reference in _shown)
        {
            builder.OpenComponent<BlazoredModalInstance>(0);
            builder.SetKey(reference);
            builder.AddComponentParameter(1, nameof(BlazoredModalInstance.Reference), reference);
            builder.CloseComponent();
        }
    }

    public void Dispose()
    {
        if (OuterHost != null)
            return;
        Service.Shown -= OnShown;
        Service.Closed -= OnClosed;
        Navigation.LocationChanged -= OnLocationChanged;
    }
}
