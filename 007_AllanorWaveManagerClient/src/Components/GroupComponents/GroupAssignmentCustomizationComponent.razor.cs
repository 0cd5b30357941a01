/*
 * Lets the user customize a CustomizableProductDataVM inside a modal and return it. On
 * initialization the incoming data is wrapped in a GroupAssignmentCustomizationVM built with the
 * localizer. The EditContext tracks that wrapper, so validation follows the wrapper's rules. The
 * render tree shows the shared CustomizableProductDataComponent with only customization enabled,
 * plus an Update button. Clicking it validates the whole context and, only on success, closes the
 * cascaded modal with an Ok result. On failure the modal stays open and the summary lists the
 * errors.
 */
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Groups;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.GroupComponents;

public class GroupAssignmentCustomizationComponent : ComponentBase
{
    private EditContext _editContext;
    private GroupAssignmentCustomizationVM _groupAssignmentCustomizationVM;

    /// <summary>
    /// Cascaded by the enclosing Blazored modal; OnUpdateClicked relies on it being present to
    /// close the dialog.
    /// </summary>
    [CascadingParameter]
    BlazoredModalInstance _blazoredModalInstance { get; set; }

    [Parameter]
    public CustomizableProductDataVM CustomizableDataVM { get; set; }

    [Inject]
    private IStringLocalizer<GroupAssignmentCustomizationComponent> _localize { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Validation runs on this wrapper rather than on CustomizableDataVM directly, which is why
        // the EditContext below is built over it.
        _groupAssignmentCustomizationVM = new(_localize)
        {
            CustomizableData = CustomizableDataVM
        };

        // Prépare l'édition
        _editContext = new EditContext(_groupAssignmentCustomizationVM);
    }

    /// <summary>
    /// Validate runs each registered validator (here DataAnnotationsValidator) and returns true
    /// only when no messages remain. The modal result carries the CustomizableDataVM parameter, not
    /// the wrapper.
    /// </summary>
    public async void OnUpdateClicked(MouseEventArgs args)
    {
        // Vérifie que les données sont valides
        if (_editContext.Validate())
        {
            // Garde les valeurs saisies
            await _blazoredModalInstance.CloseAsync(ModalResult.Ok<CustomizableProductDataVM>(CustomizableDataVM));
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        if (_editContext != null)
        {
            builder.OpenComponent<EditForm>(1);
            builder.AddComponentParameter(2, nameof(EditForm.EditContext), _editContext);
            // The fragment ignores the form's context argument; BuildFormContent reads the wrapper
            // field directly.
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
        // The child receives the wrapper's CustomizableData, and IsCustomizationActivated is the
        // only mode set to true.
        builder.AddComponentParameter(17, "Data", _groupAssignmentCustomizationVM.CustomizableData);
        builder.AddComponentParameter(18, "Title", (string)_localize["Customization"]);
        builder.AddComponentParameter(19, "IsEditionActivated", false);
        builder.AddComponentParameter(20, "IsCustomizationActivated", true);
        builder.AddComponentParameter(21, "IsIncrementActivated", false);
        builder.CloseComponent();
        builder.CloseElement();

        // Bouton de mise à jour
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "d-flex justify-content-around mt-4");
        builder.OpenElement(24, "button");
        // Creating the callback with this as receiver asks the component to re-render after the
        // handler is invoked, so validation messages can appear.
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUpdateClicked));
        builder.AddAttribute(26, "class", "btn btn-primary");
        builder.AddContent(27, _localize["Update"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
