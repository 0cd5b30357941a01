/*
 * Shows a modal form for importing a reference configuration from an uploaded file. On
 * initialization it builds a view model and wraps it in an EditContext. The view model gets the
 * ProductCode parameter or a fixed default, a name and description stamped with the current UTC
 * date, and the ConfigurationFile type. The render tree binds inputs for Name, Description and
 * Type to the view model, plus an InputFile whose change event stores the chosen file. Import
 * needs a valid form and a chosen file. It then sends the file with name, description and type,
 * and closes the modal only when the server reports creation, showing a spinner meanwhile.
 */
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Resources;

namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents
{
    public class ReferenceConfigurationImportComponent : ComponentBase
    {
        #region Constants

        /// <summary>
        /// Fallback product code used when the ProductCode parameter is null.
        /// </summary>
        private const int FIRST_SUPPORTED_PRODUCT_CODE = 48;
        #endregion

        #region Fields

        /// <summary>
        /// Assigned in OnInitialized, which is synchronous and runs before the first render, so the
        /// form is present from the first render on.
        /// </summary>
        protected EditContext _editContext = null;
        private ReferenceConfigurationImportVM _referenceConfigurationImportVM = null;
        /// <summary>
        /// True while the import request is pending; while it is set, a spinner replaces the Import
        /// button.
        /// </summary>
        private bool _isInProgress = false;
        #endregion

        #region Parameters

        /// <summary>
        /// Optional; a null value falls back to FIRST_SUPPORTED_PRODUCT_CODE.
        /// </summary>
        [Parameter] public int? ProductCode { get; set; }
        #endregion

        #region Cascading parameters
        /// <summary>
        /// Cascaded by the Blazored modal host and used to close the dialog once the import
        /// succeeds.
        /// </summary>
        [CascadingParameter] BlazoredModalInstance _blazoredModalInstance { get; set; }
        #endregion

        #region Injections

        [Inject] private IStringLocalizer<ReferenceConfigurationImportComponent> _localize { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private ReferenceConfigurationService _referenceConfigurationService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        #endregion

        #region Life Cycle

        protected override void OnInitialized()
        {
            // The default name is "RC_" followed by today's UTC date in yyyy-MM-dd form, used as a
            // localizer key; when there is no matching resource, the localizer returns the key
            // itself, so the text shows as built.
            _referenceConfigurationImportVM = new ReferenceConfigurationImportVM(_localize)
            {
                ProductCode = ProductCode ?? FIRST_SUPPORTED_PRODUCT_CODE,
                Name = _localize["RC_" + DateTime.UtcNow.ToString("yyyy-MM-dd")],
                Description = _localize["Imported reference configuration on " + DateTime.UtcNow.ToString("yyyy-MM-dd")],
                Type = Shared.Enums.EReferenceConfigurationType.ConfigurationFile
            };
            // The EditContext lets DataAnnotationsValidator and the bound inputs validate and
            // track the view model.
            _editContext = new EditContext(_referenceConfigurationImportVM);
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Runs from the Import button; it sends nothing unless the form validates and a file is
        /// chosen, and closes the modal only when the server confirms creation.
        /// </summary>
        public async void OnImportClicked(MouseEventArgs args)
        {
            // A missing file stops the import even when validation passes, and in that case no
            // request is sent and no toast appears.
            if(_editContext.Validate() && _referenceConfigurationImportVM.File != null)
            {
                _isInProgress = true;
                // Re-rendering before the await makes the spinner visible while the upload runs.
                StateHasChanged();

                try
                {
                // The file goes to the service separately from the DTO, which carries only the
                // name, description and type.
                var response = await _referenceConfigurationService.ImportReferenceConfigurationAPI(
                    _referenceConfigurationImportVM.File, 
                    new ReferenceConfigurationImportRequestDTO()
                    {
                        Name = _referenceConfigurationImportVM.Name,
                        Description = _referenceConfigurationImportVM.Description,
                        Type = _referenceConfigurationImportVM.Type
                });

                // A null result is reported as no server response rather than as a failed import.
                if(response != null)
                {
                    if(response.IsCreated)
                    {
                        _toastService.ShowSuccess(_localize["A new reference configuration has been created."]);
                        // The modal closes only when the server reports that the configuration was
                        // created.
                        await _blazoredModalInstance.CloseAsync();
                    }
                    else
                    {
                        // On a reported failure the modal stays open, so the user can change the
                        // inputs or the file and try again.
                        _toastService.ShowError(_localize["An error has occured, error : " + response.ErrorMessage]);
                    }
                }
                else
                {
                    _toastService.ShowError(_localize["No response from server"]);
                }
                }
                catch(Exception ex)
                {
                    // Exceptions from the upload are turned into an error toast instead of leaving
                    // the handler, and the modal stays open.
                    _toastService.ShowError(_localize["An error has occured, error : " + ex.Message]);
                }

                // The flag is reset after either outcome, including an exception from the service
                // call, so the spinner does not stay showing.
                _isInProgress = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Called by the InputFile's OnChange; a FileCount of zero, as when the selection is
        /// cleared, resets File to null, and that blocks Import.
        /// </summary>
        private void OnFileSelected(InputFileChangeEventArgs e)
        {
            _referenceConfigurationImportVM.File = e.FileCount > 0 ? e.File : null;
        }
        #endregion

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed literals per call site so the renderer can match frames
        /// between renders; each one must stay unique within this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            if(_editContext != null)
            {
                builder.OpenComponent<EditForm>(1);
                builder.AddAttribute(2, "EditContext", _editContext);
                builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(4);
                    formBuilder.CloseComponent();
                    formBuilder.OpenComponent<ValidationSummary>(5);
                    formBuilder.CloseComponent();

                    formBuilder.OpenElement(6, "div");

                    // Name
                    formBuilder.OpenComponent<FieldSetComponent>(7);
                    formBuilder.AddAttribute(8, "Label", _localize["Name"].Value);
                    formBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<InputText>(10);
                        fieldBuilder.AddAttribute(11, "class", "form-control");
                        fieldBuilder.AddAttribute(12, "Value", _referenceConfigurationImportVM.Name);
                        // ValueChanged writes the edited text back into the view model, which is
                        // the object the EditContext validates.
                        fieldBuilder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _referenceConfigurationImportVM.Name = value; }));
                        // InputBase requires ValueExpression; it names the bound property so
                        // validation messages and field styling attach to the right field.
                        fieldBuilder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => _referenceConfigurationImportVM.Name));
                        fieldBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    // Description
                    formBuilder.OpenComponent<FieldSetComponent>(15);
                    formBuilder.AddAttribute(16, "Label", _localize["Description"].Value);
                    formBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<InputTextArea>(18);
                        fieldBuilder.AddAttribute(19, "class", "form-control");
                        fieldBuilder.AddAttribute(20, "Value", _referenceConfigurationImportVM.Description);
                        fieldBuilder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _referenceConfigurationImportVM.Description = value; }));
                        fieldBuilder.AddAttribute(22, "ValueExpression", (Expression<Func<string>>)(() => _referenceConfigurationImportVM.Description));
                        fieldBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    // Type
                    formBuilder.OpenComponent<FieldSetComponent>(23);
                    formBuilder.AddAttribute(24, "Label", _localize["Type"].Value);
                    formBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        // The select is bound to the enum directly, so the chosen option is stored
                        // as an EReferenceConfigurationType value.
                        fieldBuilder.OpenComponent<InputSelect<EReferenceConfigurationType>>(26);
                        fieldBuilder.AddAttribute(27, "class", "form-select");
                        fieldBuilder.AddAttribute(28, "Value", _referenceConfigurationImportVM.Type);
                        fieldBuilder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<EReferenceConfigurationType>(this, value => { _referenceConfigurationImportVM.Type = value; }));
                        fieldBuilder.AddAttribute(30, "ValueExpression", (Expression<Func<EReferenceConfigurationType>>)(() => _referenceConfigurationImportVM.Type));
                        fieldBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(optionBuilder =>
                        {
                            // Options are built from every member of the enum, labelled with each
                            // member's description.
                            foreach(EReferenceConfigurationType type in Enum.GetValues(typeof(EReferenceConfigurationType)))
                            {
                                // None is left out of the list, so the user cannot pick it.
                                if(type != EReferenceConfigurationType.None)
                                {
                                    optionBuilder.OpenElement(32, "option");
                                    optionBuilder.AddAttribute(33, "value", type);
                                    optionBuilder.AddContent(34, type.GetDescription());
                                    optionBuilder.CloseElement();
                                }
                            }
                        }));
                        fieldBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    // File
                    formBuilder.OpenComponent<FieldSetComponent>(35);
                    formBuilder.AddAttribute(36, "Label", _localize["Upload a file (.bin)"].Value);
                    formBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenElement(38, "div");
                        fieldBuilder.AddAttribute(39, "class", "input-group");
                        fieldBuilder.OpenElement(40, "div");
                        fieldBuilder.AddAttribute(41, "class", "custom-file");
                        // The file input is not bound through the EditContext; its selection
                        // reaches the view model only through OnFileSelected.
                        fieldBuilder.OpenComponent<InputFile>(42);
                        fieldBuilder.AddAttribute(43, "class", "custom-file-input");
                        fieldBuilder.AddAttribute(44, "aria-describedby", "inputRefFileFileAddon01");
                        fieldBuilder.AddAttribute(45, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                        fieldBuilder.CloseComponent();
                        fieldBuilder.OpenElement(46, "label");
                        fieldBuilder.AddAttribute(47, "class", "custom-file-label");
                        fieldBuilder.AddAttribute(48, "style", "overflow: hidden;");
                        // The label shows the view model's FileName, so it reflects the file
                        // chosen through OnFileSelected.
                        fieldBuilder.AddContent(49, _referenceConfigurationImportVM.FileName);
                        fieldBuilder.CloseElement();
                        fieldBuilder.CloseElement();
                        fieldBuilder.CloseElement();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();

                builder.OpenElement(50, "div");
                // The spinner takes the place of the Import button while an import is in progress.
                if(_isInProgress)
                {
                    builder.OpenComponent<SpinnerComponent>(51);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "d-flex justify-content-around mt-4");
                    builder.OpenElement(54, "button");
                    builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnImportClicked));
                    builder.AddAttribute(56, "class", "btn btn-primary");
                    builder.AddContent(57, _localize["Import"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Shown only while _editContext is null.
                builder.OpenComponent<SpinnerComponent>(58);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        #endregion
    }
}
