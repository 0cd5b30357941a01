/*
 * Renders a modal form, built by hand in BuildRenderTree, that edits the name and description of
 * one reference configuration. OnInitialized copies the Id, Name and Description of the
 * ReferenceConfigurationVM parameter into a ReferenceConfigurationInfoUpdateVM and wraps it in an
 * EditContext, and the form's two inputs write back into that copy. Clicking Save validates
 * through the EditContext, sends the three values to the reference configuration service and shows
 * a localized toast for the outcome. The cascading modal is closed only after a confirmed update.
 * While the request runs, _isInProgress swaps the Save button for a spinner.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Blazored.Modal;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;


namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents
{
    public class ReferenceConfigurationInformationUpdateComponent : ComponentBase
    {
        /// <summary>
        /// Stays null until OnInitialized runs; BuildRenderTree shows only a spinner while it is
        /// null.
        /// </summary>
        protected EditContext _editContext;
        private ReferenceConfigurationInfoUpdateVM _referenceConfigurationInfoUpdateVM;
        /// <summary>
        /// Set for the length of a save request so the next render shows the spinner in place of
        /// the Save button.
        /// </summary>
        private bool _isInProgress;


        /// <summary>
        /// Supplied by the hosting Blazored modal; used here only to close it after a successful
        /// update.
        /// </summary>
        [CascadingParameter] private BlazoredModalInstance _blazoredModalInstance { get; set; }
        [Inject] private IStringLocalizer<ReferenceConfigurationInformationUpdateComponent> _localize { get; set; }
        [Inject] private IToastService _toastService { get; set; }

        [Inject] private ReferenceConfigurationService _referenceConfigurationService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Parameter] public ReferenceConfigurationVM? ReferenceConfigurationVM { get; set; }

        protected override void OnInitialized()
        {
            // ReferenceConfigurationVM exposes only getters, so the form edits this separate copy
            // and the grid row keeps its values until the server confirms.
            _referenceConfigurationInfoUpdateVM = new ReferenceConfigurationInfoUpdateVM(_localize)
            {
                Id = ReferenceConfigurationVM.Id,
                Name = ReferenceConfigurationVM.Name,
                Description = ReferenceConfigurationVM.Description
            };

            // Validate on this context runs the view model's IValidatableObject rules once the
            // DataAnnotationsValidator in the form has attached to it.
            _editContext = new EditContext(_referenceConfigurationInfoUpdateVM);
        }

        public async void OnSaveClicked(MouseEventArgs args)
        {
            // Returns false when any rule yields a message, for example a whitespace-only Name;
            // nothing is sent then, and the ValidationSummary lists the messages.
            if (_editContext.Validate())
            {
                _isInProgress = true;
                // Renders now so the spinner appears before the request is awaited.
                StateHasChanged();
                try
                {
                var response = await _referenceConfigurationService.UpdateReferenceConfigurationInfoAPI(new()
                {
                    Id = _referenceConfigurationInfoUpdateVM.Id,
                    Name = _referenceConfigurationInfoUpdateVM.Name,
                    Description = _referenceConfigurationInfoUpdateVM.Description,
                });

                // A null response and a response with IsUpdated false are reported separately, the
                // second one with the server's ErrorMessage.
                if (response is not null)
                {
                    if (response.IsUpdated)
                    {
                        _toastService.ShowSuccess(_localize["The reference configuration information has been successfully updated."]);
                        // Because the modal closes only here, every failure path leaves the form
                        // open with the user's input for another try.
                        await _blazoredModalInstance.CloseAsync();
                    }
                    else
                        _toastService.ShowError(_localize["An error has occured, error : " + response.ErrorMessage]);
                }
                else
                    _toastService.ShowError(_localize["No response from server"]);
                }
                catch(Exception ex)
                {
                    // Exceptions from the call end up as a toast instead of propagating, so the
                    // reset below still runs.
                    _toastService.ShowError(_localize["An error has occured, error : " + ex.Message]);
                }

                // Reached on every outcome, restoring the Save button.
                _isInProgress = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Each sequence number is a fixed constant for its call site, which lets the renderer
        /// match frames between renders, so added frames need numbers of their own.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            if (_editContext is not null)
            {
                builder.OpenComponent<EditForm>(1);
                builder.AddComponentParameter(2, "EditContext", _editContext);
                builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(4);
                    formBuilder.CloseComponent();
                    formBuilder.OpenComponent<ValidationSummary>(6);
                    formBuilder.CloseComponent();

                    formBuilder.OpenElement(8, "div");

                    formBuilder.OpenComponent<FieldSetComponent>(9);
                    formBuilder.AddComponentParameter(10, "Label", (string)_localize["Name"]);
                    formBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<InputText>(12);
                        fieldBuilder.AddComponentParameter(13, "class", "form-control");
                        // Value, ValueChanged and ValueExpression together make a two-way binding;
                        // ValueExpression identifies Name as the field so its validation messages
                        // attach to this input.
                        fieldBuilder.AddComponentParameter(14, "Value", _referenceConfigurationInfoUpdateVM.Name);
                        fieldBuilder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _referenceConfigurationInfoUpdateVM.Name = value; }));
                        fieldBuilder.AddComponentParameter(16, "ValueExpression", (Expression<Func<string>>)(() => _referenceConfigurationInfoUpdateVM.Name));
                        fieldBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FieldSetComponent>(18);
                    formBuilder.AddComponentParameter(19, "Label", (string)_localize["Description"]);
                    formBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<InputTextArea>(21);
                        fieldBuilder.AddComponentParameter(22, "class", "form-control");
                        // Same binding pattern as the name field, applied to Description.
                        fieldBuilder.AddComponentParameter(23, "Value", _referenceConfigurationInfoUpdateVM.Description);
                        fieldBuilder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _referenceConfigurationInfoUpdateVM.Description = value; }));
                        fieldBuilder.AddComponentParameter(25, "ValueExpression", (Expression<Func<string>>)(() => _referenceConfigurationInfoUpdateVM.Description));
                        fieldBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();

                builder.OpenElement(26, "div");
                if (_isInProgress)
                {
                    builder.OpenComponent<SpinnerComponent>(27);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "d-flex justify-content-around mt-4");
                    builder.OpenElement(30, "button");
                    // The callback is created with this as receiver, so the component re-renders
                    // after the handler is invoked.
                    builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
                    builder.AddAttribute(32, "class", "btn btn-primary");
                    builder.AddContent(33, (string)_localize["Save"]);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Shown only before _editContext exists.
                builder.OpenComponent<SpinnerComponent>(34);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
