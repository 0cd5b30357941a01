/*
 * Renders a modal form for importing a firmware file with a name and description, and sends it to
 * the server through FirmwareService. OnInitialized creates the view model and the EditContext
 * that the form, its inputs and OnImportClicked all share. The inputs write straight into that
 * view model, and OnFileSelected stores the chosen file in it. OnImportClicked validates the form
 * and sets _isInProgress so the next render replaces the Import button with a spinner. It then
 * awaits the import, reports the result in a toast, and closes the modal on success.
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
    public class FirmwareImportComponent : ComponentBase
    {
        #region Properties

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Tracks field values and validation state for _firmwareImportVM. It stays null until
        /// OnInitialized runs, and while it is null BuildRenderTree shows only a spinner.
        /// </summary>
        protected EditContext _editContext;

        private FirmwareImportVM _firmwareImportVM;

        /// <summary>
        /// True while the import request is in flight. BuildRenderTree reads it to show the spinner
        /// in place of the Import button.
        /// </summary>
        private bool _isInProgress;

        #endregion

        #region Property Getters/Setters

        /// <summary>
        /// Supplied by the enclosing Blazored modal; OnImportClicked closes it after a successful
        /// import.
        /// </summary>
        [CascadingParameter] private BlazoredModalInstance _blazoredModalInstance { get; set; }

        [Inject] private IStringLocalizer<FirmwareImportComponent> _localize { get; set; }

        [Inject] private IToastService _toastService { get; set; }

        [Inject] private FirmwareService _firmwareService { get; set; }

        #endregion

        #region Methods

        protected override void OnInitialized()
        {
            _firmwareImportVM = new FirmwareImportVM(_localize);
            // The EditContext must wrap the same view model instance that the inputs write to, so
            // that Validate checks the values the user actually entered.
            _editContext = new EditContext(_firmwareImportVM);
        }

        public async void OnImportClicked(MouseEventArgs args)
        {
            // Validate runs the validators attached by the DataAnnotationsValidator inside the
            // form. It returns false on any failed rule, and those messages then appear in the
            // ValidationSummary.
            if (_editContext.Validate())
            {
                // If the form is valid but no file is selected, nothing happens: no request is
                // sent and no message is shown.
                if (_firmwareImportVM.File != null)
                {
                    _isInProgress = true;
                    // Forces a render now, so the spinner is on screen before the request is
                    // awaited.
                    StateHasChanged();
                    var response = await _firmwareService.ImportFirmwareAPI(_firmwareImportVM.File, new Shared.DTO.Firmwares.FirmwareImportRequestDTO { Name = _firmwareImportVM.Name, Description = _firmwareImportVM.Description });

                    // A null response is treated as the server not answering. Otherwise IsCreated
                    // decides between the success path and the error path.
                    if (response != null)
                    {
                        if (response.IsCreated)
                        {
                            _toastService.ShowSuccess(_localize["A new firmware has been created."]);
                            // The modal closes only on success. On failure the form stays open
                            // with its values kept, so the user can try again.
                            await _blazoredModalInstance.CloseAsync();
                        }
                        else
                        {
                            _toastService.ShowError(_localize["Failed to import firmware, error : " + response.ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }

                    // Reached on every path that sent a request, so the Import button reappears
                    // after a failure.
                    _isInProgress = false;
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Called by the InputFile's OnChange. A selection with zero files clears the stored file,
        /// which makes OnImportClicked skip the request.
        /// </summary>
        private void OnFileSelected(InputFileChangeEventArgs e)
        {
            _firmwareImportVM.File = e.FileCount > 0 ? e.File : null;
        }

        /// <summary>
        /// Sequence numbers are fixed constants tied to each source position, so the renderer's
        /// diff can match nodes between renders. Keep them constant, and give any new node a number
        /// of its own.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            if (_editContext != null)
            {
                builder.OpenComponent<EditForm>(1);
                builder.AddAttribute(2, "EditContext", _editContext);
                // The EditForm's ChildContent is a RenderFragment<EditContext>. Its context
                // argument goes unused because the fields bind directly to the component's view
                // model.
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
                        fieldBuilder.AddAttribute(14, "Value", _firmwareImportVM.Name);
                        // Writes each edit back into the view model. Creating the callback with
                        // this as receiver makes the component re-render after every change.
                        fieldBuilder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _firmwareImportVM.Name = value));
                        // Tells InputText which model field it edits, so the EditContext can
                        // attach that field's validation messages and CSS state.
                        fieldBuilder.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => _firmwareImportVM.Name));
                        fieldBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FieldSetComponent>(18);
                    formBuilder.AddAttribute(19, "Label", _localize["Description"].Value);
                    formBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<InputTextArea>(21);
                        fieldBuilder.AddAttribute(22, "class", "form-control");
                        fieldBuilder.AddAttribute(23, "Value", _firmwareImportVM.Description);
                        fieldBuilder.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _firmwareImportVM.Description = value));
                        fieldBuilder.AddAttribute(25, "ValueExpression", (Expression<Func<string>>)(() => _firmwareImportVM.Description));
                        fieldBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FieldSetComponent>(27);
                    formBuilder.AddAttribute(28, "Label", _localize["Upload a firmware file (.bin)"].Value);
                    formBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenElement(30, "div");
                        fieldBuilder.AddAttribute(31, "class", "input-group");
                        fieldBuilder.OpenElement(32, "div");
                        fieldBuilder.AddAttribute(33, "class", "custom-file");
                        fieldBuilder.OpenComponent<InputFile>(34);
                        fieldBuilder.AddAttribute(35, "class", "custom-file-input");
                        fieldBuilder.AddAttribute(36, "aria-describedby", "inputFirmwareFileFileAddon01");
                        // Routes the file picker's change event to OnFileSelected; the re-render
                        // that follows the callback refreshes the label below.
                        fieldBuilder.AddAttribute(37, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                        fieldBuilder.CloseComponent();
                        fieldBuilder.OpenElement(39, "label");
                        fieldBuilder.AddAttribute(40, "class", "custom-file-label");
                        fieldBuilder.AddAttribute(41, "style", "overflow: hidden;");
                        // The label text comes from the view model's FileName.
                        fieldBuilder.AddContent(42, _firmwareImportVM.FileName);
                        fieldBuilder.CloseElement();
                        fieldBuilder.CloseElement();
                        fieldBuilder.CloseElement();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();

                builder.OpenElement(43, "div");
                // While an import runs, the spinner takes the button's place entirely, so a second
                // click cannot start another import.
                if (_isInProgress)
                {
                    builder.OpenComponent<SpinnerComponent>(44);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "d-flex justify-content-around mt-4");
                    builder.OpenElement(47, "button");
                    builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnImportClicked));
                    builder.AddAttribute(49, "class", "btn btn-primary");
                    builder.AddContent(50, _localize["Import"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Shown only when no EditContext exists yet, because the form cannot render
                // without one.
                builder.OpenComponent<SpinnerComponent>(51);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        #endregion
    }
}
