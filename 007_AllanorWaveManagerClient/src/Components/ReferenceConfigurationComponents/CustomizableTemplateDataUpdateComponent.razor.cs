/*
 * Shows a modal form for editing the customizable data of one reference configuration template,
 * chosen by ReferenceConfigurationId. On initialization it fetches the template and maps its
 * customizable data into a view model wrapped by an EditContext. If nothing usable comes back, it
 * shows an error toast and closes the modal. Rendering shows a spinner until that EditContext
 * exists, then the form and a Save button. Saving validates, converts the view model back to a
 * request DTO and sends it, closing the modal only when the server reports the update;
 * _isInProgress swaps the button for a spinner while the request runs.
 */
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Resources;

namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents
{
    public class CustomizableTemplateDataUpdateComponent : ComponentBase
    {
        #region Fields

        /// <summary>
        /// Cascaded by the Blazored modal host that shows this component, and used to close the
        /// dialog after a load failure or a successful save.
        /// </summary>
        [CascadingParameter] BlazoredModalInstance _blazoredModalInstance { get; set; }

        /// <summary>
        /// Stays null until the template data has loaded; BuildRenderTree treats null as still
        /// loading and renders a spinner instead of the form.
        /// </summary>
        private EditContext _editContext = null;
        private CustomizableTemplateDataUpdateVM _customizableTemplateDataUpdateVM = null;
        /// <summary>
        /// True while the update request is pending; while it is set, a spinner replaces the Save
        /// button, so the button cannot send the request again.
        /// </summary>
        private bool _isInProgress = false;
        #endregion

        #region Parameters

        /// <summary>
        /// Id of the template to load; it is copied both into the view model and into the update
        /// request.
        /// </summary>
        [Parameter] public int ReferenceConfigurationId { get; set; }
        #endregion

        #region Injections

        [Inject] private IStringLocalizer<CustomizableTemplateDataUpdateComponent> _localize { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private ReferenceConfigurationService _referenceConfigurationService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        #endregion

        #region Life Cycle

        protected override async Task OnInitializedAsync()
        {
            // A null response and a response without CustomizableData are treated the same and
            // both take the error branch.
            var response = await _referenceConfigurationService.GetReferenceConfigurationTemplateAPI(ReferenceConfigurationId);
            if(response?.CustomizableData != null)
            {
                // The view model wraps the mapped copy of the server data, passing fixed flag
                // values and the Manual customization method.
                _customizableTemplateDataUpdateVM = new CustomizableTemplateDataUpdateVM(_localize)
                {
                    Id = ReferenceConfigurationId,
                    CustomizableData = SharedProductDataComponents.ViewModels.CustomizableProductDataVM.MapCustomizableProductData(response.CustomizableData, false, false, SharedProductDataComponents.Enums.ECustomizationMethod.Manual, null)
                };
                // Creating the EditContext lets DataAnnotationsValidator validate the view model,
                // and it switches the render from the spinner to the form.
                _editContext = new EditContext(_customizableTemplateDataUpdateVM);
            }
            else
            {
                _toastService.ShowError(_localize["Failed to download template customizable data!"]);
                // After a failed load the modal closes with _editContext still null, so the form
                // is never built.
                await _blazoredModalInstance.CloseAsync();
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Runs from the Save button; the form is only sent when validation passes, and the modal
        /// is closed only on a confirmed update.
        /// </summary>
        public async void OnSaveClicked(MouseEventArgs args)
        {
            // Validate runs the validators registered by the form's DataAnnotationsValidator; on
            // failure ValidationSummary lists the messages and nothing is sent.
            if(_editContext.Validate())
            {
                _isInProgress = true;
                // Re-rendering before the await makes the spinner appear while the request is in
                // flight.
                StateHasChanged();
                try
                {

                // The request carries the edited data converted back into the DTO shape the
                // service expects.
                var referenceConfigurationTemplate = new ReferenceConfigurationTemplateCustomizableDataUpdateRequestDTO()
                {
                    Id = ReferenceConfigurationId,
                    CustomizableData = _customizableTemplateDataUpdateVM.CustomizableData.GetCustomizableProductDataDTO()
                };

                var updateResponse = await _referenceConfigurationService.UpdateReferenceConfigurationTemplateCustomizableDataAPI(referenceConfigurationTemplate);
                // A null result is reported as no server response rather than as a failed update.
                if(updateResponse != null)
                {
                    if(updateResponse.IsUpdated)
                    {
                        _toastService.ShowSuccess(_localize["The reference configuration template customizable data has been successfully updated."]);
                        await _blazoredModalInstance.CloseAsync();
                    }
                    else
                    {
                        // On a reported failure the modal stays open, so the user can correct the
                        // data and save again.
                        _toastService.ShowError(_localize["An error has occured, error : " + updateResponse.ErrorMessage]);
                    }
                }
                else
                {
                    _toastService.ShowError(_localize["No response from server"]);
                }
                }
                catch(Exception ex)
                {
                    // Any exception from the conversion or the service call ends up here as an
                    // error toast, and the modal stays open.
                    _toastService.ShowError(_localize["An error has occured, error : " + ex.Message]);
                }

                // The flag is reset on both the success and the failure paths, including an
                // exception from the request, so the spinner does not stay.
                _isInProgress = false;
                StateHasChanged();
            }
        }
        #endregion

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed literals per call site so the renderer can match frames
        /// between renders; a new frame needs its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            if(_editContext != null)
            {
                builder.OpenComponent<EditForm>(1);
                builder.AddAttribute(2, "EditContext", _editContext);
                // The fragment ignores its EditContext argument and reads the view model fields
                // directly.
                builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(4);
                    formBuilder.CloseComponent();
                    formBuilder.OpenComponent<ValidationSummary>(5);
                    formBuilder.CloseComponent();

                    formBuilder.OpenElement(6, "div");
                    formBuilder.AddAttribute(7, "class", "container p-0 overflow-auto");
                    formBuilder.OpenElement(8, "div");
                    formBuilder.AddAttribute(9, "class", "form-row m-2");
                    // The view model's data object is handed over as Data, with editing turned on
                    // and customization and increment turned off.
                    formBuilder.OpenComponent<CustomizableProductDataComponent>(10);
                    formBuilder.AddAttribute(11, "Data", _customizableTemplateDataUpdateVM.CustomizableData);
                    formBuilder.AddAttribute(12, "Title", _localize["Customizable data"].Value);
                    formBuilder.AddAttribute(13, "IsEditionActivated", true);
                    formBuilder.AddAttribute(14, "IsCustomizationActivated", false);
                    formBuilder.AddAttribute(15, "IsIncrementActivated", false);
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();

                builder.OpenElement(16, "div");
                // The spinner takes the place of the Save button while a save is in progress.
                if(_isInProgress)
                {
                    builder.OpenComponent<SpinnerComponent>(17);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "d-flex justify-content-around mt-4");
                    builder.OpenElement(20, "button");
                    builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
                    builder.AddAttribute(22, "class", "btn btn-primary");
                    builder.AddContent(23, _localize["Save"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Shown while the template is still loading or after a failed load.
                builder.OpenComponent<SpinnerComponent>(24);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        #endregion
    }
}
