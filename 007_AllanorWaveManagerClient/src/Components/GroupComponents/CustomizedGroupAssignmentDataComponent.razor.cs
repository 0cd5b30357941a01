/*
 * Shows a CustomizableProductDataVM without letting the user change it. When the component
 * initializes, it wraps the view model in an EditContext. The render tree then places an EditForm
 * around the shared CustomizableProductDataComponent, with editing, customization and increment
 * all switched off. Until that context exists, a spinner is drawn instead. The form has a
 * validator and a summary, but this component offers no submit path or button.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.GroupComponents;

public class CustomizedGroupAssignmentDataComponent: ComponentBase
{
    protected EditContext _editContext;

    [Parameter]
    public CustomizableProductDataVM CustomizableDataVM { get; set; }

    [Inject]
    private IStringLocalizer<CustomizedGroupAssignmentDataComponent> _localize { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// The context is built over the parameter object itself, so validation messages are keyed to
    /// its properties. EditContext throws on a null model, so a null parameter fails here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Prépare l'édition
        _editContext = new EditContext(CustomizableDataVM);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        if (_editContext != null)
        {
            builder.OpenComponent<EditForm>(1);
            builder.AddComponentParameter(2, nameof(EditForm.EditContext), _editContext);
            // EditForm passes its context to this fragment, but the lambda ignores it and returns
            // BuildFormContent as a RenderFragment, which reads the component's own fields
            // instead.
            builder.AddComponentParameter(3, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }
        else
        {
            // En attente des données
            builder.OpenComponent<SpinnerComponent>(4);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers are fixed literals per call site; the renderer uses them to match frames
    /// between renders, so keep each one constant.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(10);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(11);
        builder.CloseComponent();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "container p-0 overflow-auto");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "form-row m-2");
        builder.OpenComponent<CustomizableProductDataComponent>(16);
        builder.AddComponentParameter(17, "Data", CustomizableDataVM);
        builder.AddComponentParameter(18, "Title", (string)_localize["Customized data"]);
        builder.AddComponentParameter(19, "IsEditionActivated", false);
        builder.AddComponentParameter(20, "IsCustomizationActivated", false);
        builder.AddComponentParameter(21, "IsIncrementActivated", false);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
