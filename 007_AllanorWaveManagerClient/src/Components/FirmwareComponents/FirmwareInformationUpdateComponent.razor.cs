/*
 * Renders a modal form that edits the name and description of an existing firmware and saves them
 * through FirmwareService. OnInitialized copies Id, Name and Description from the FirmwareVM
 * parameter into a separate view model wrapped by an EditContext, so the inputs edit the copy and
 * leave the caller's object alone. OnSaveClicked validates the form and sets _isInProgress so the
 * next render shows a spinner instead of the Save button. It then sends the update, reports the
 * outcome in a toast, and closes the modal on success.
 */
using Allanor.WaveManager.Client.Components.FirmwareComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.FirmwareServices;
using Blazored.Modal;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Client.Components.FirmwareComponents
{
    public class FirmwareInformationUpdateComponent : ComponentBase
    {
        #region Properties

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Holds values and validation state for _firmwareInfoUpdateVM. It stays null until
        /// OnInitialized runs, and while it is null BuildRenderTree renders only a spinner.
        /// </summary>
        protected EditContext _editContext;

        private FirmwareInfoUpdateVM _firmwareInfoUpdateVM;

        /// <summary>
        /// True while the update request is pending. It switches the button area to a spinner, so
        /// no second save can be triggered.
        /// </summary>
        private bool _isInProgress;

        #endregion

        #region Property Getters/Setters

        /// <summary>
        /// Supplied by the enclosing Blazored modal; OnSaveClicked closes it after a successful
        /// update.
        /// </summary>
        [CascadingParameter] private BlazoredModalInstance _blazoredModalInstance { get; set; }

        /// <summary>
        /// The component that opens the modal must set this. OnInitialized reads it without a null
        /// check, so a missing value throws there.
        /// </summary>
        [Parameter]
        public FirmwareVM FirmwareVM { get; set; }

        [Inject] private IStringLocalizer<FirmwareInformationUpdateComponent> _localize { get; set; }

        [Inject] private IToastService _toastService { get; set; }

        [Inject] private FirmwareService _firmwareService { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Runs once per component instance, so the copy reflects FirmwareVM as it was when the
        /// form opened. Later changes to the parameter are not copied again.
        /// </summary>
        protected override void OnInitialized()
        {
            // Id has no input bound to it. It passes unchanged into the request DTO to name the
            // firmware being updated.
            _firmwareInfoUpdateVM = new FirmwareInfoUpdateVM(_localize)
            {
                Id = FirmwareVM.Id,
                Name = FirmwareVM.Name,
                Description = FirmwareVM.Description
            };
            _editContext = new EditContext(_firmwareInfoUpdateVM);
        }

        public async void OnSaveClicked(MouseEventArgs args)
        {
            // Once validation passes, the request is always sent; no other precondition is
            // checked.
            if (_editContext.Validate())
            {
                _isInProgress = true;
                // Renders before the await, so the spinner shows for the whole request.
                StateHasChanged();
                var response = await _firmwareService.UpdateFirmwareInfoAPI(new Shared.DTO.Firmwares.FirmwareInfoUpdateRequestDTO
                {
                    Id = _firmwareInfoUpdateVM.Id,
                    Name = _firmwareInfoUpdateVM.Name,
                    Description = _firmwareInfoUpdateVM.Description
                });

                // A null response means no answer from the server. Otherwise IsUpdated picks the
                // success or error toast.
                if (response != null)
                {
                    if (response.IsUpdated)
                    {
                        _toastService.ShowSuccess(_localize["The firmware information has been successfully updated."]);
                        // The modal closes only on success. After an error the edited values stay
                        // in the form for another attempt.
                        await _blazoredModalInstance.CloseAsync();
                    }
                    else
                    {
                        _toastService.ShowError(_localize["An error has occured, error : " + response.ErrorMessage]);
                    }
                }
                else
                {
                    _toastService.ShowError(_localize["No response from server"]);
                }

                // Runs after every request, whatever its outcome, so the Save button comes back
                // whenever the modal is still open.
                _isInProgress = false;
                StateHasChanged();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are constants bound to each source position so the diff can match
            // nodes across renders. Give any added node its own fixed number.
            builder.OpenElement(0, "div");
            if (_editContext != null)
            {
                builder.OpenComponent<EditForm>(1);
                builder.AddAttribute(2, "EditContext", _editContext);
                // The EditContext argument of ChildContent is unused; the inputs bind to the
                // component's own view model.
                builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(4);
                    formBuilder.CloseComponent();
                    formBuilder.OpenComponent<ValidationSummary>(6);
                    formBuilder.CloseComponent();

                    formBuilder.OpenElement(8, "div");

                    formBuilder.OpenComponent<FieldSetComponent>(9);
                    formBuilder.AddAttribute(10, "Label", _localize["Name"].Value);
                    formBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<InputText>(12);
                        fieldBuilder.AddAttribute(13, "class", "form-control");
                        fieldBuilder.AddAttribute(14, "Value", _firmwareInfoUpdateVM.Name);
                        // Writes each keystroke's committed value into the copy, never into
                        // FirmwareVM. Using this as receiver re-renders the component afterwards.
                        fieldBuilder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _firmwareInfoUpdateVM.Name = value));
                        // Identifies the bound field so the EditContext can show its validation
                        // messages and state classes.
                        fieldBuilder.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => _firmwareInfoUpdateVM.Name));
                        fieldBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FieldSetComponent>(18);
                    formBuilder.AddAttribute(19, "Label", _localize["Description"].Value);
                    formBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<InputTextArea>(21);
                        fieldBuilder.AddAttribute(22, "class", "form-control");
                        fieldBuilder.AddAttribute(23, "Value", _firmwareInfoUpdateVM.Description);
                        fieldBuilder.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _firmwareInfoUpdateVM.Description = value));
                        fieldBuilder.AddAttribute(25, "ValueExpression", (Expression<Func<string>>)(() => _firmwareInfoUpdateVM.Description));
                        fieldBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();

                builder.OpenElement(26, "div");
                // The spinner replaces the Save button while the request runs.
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
                    builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
                    builder.AddAttribute(32, "class", "btn btn-primary");
                    builder.AddContent(33, _localize["Save"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<SpinnerComponent>(34);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        #endregion
    }
}
