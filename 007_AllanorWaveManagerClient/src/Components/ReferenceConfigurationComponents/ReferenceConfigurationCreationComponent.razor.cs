/*
 * Modal form that uploads a reference configuration binary, either for one product or for a whole
 * model. When ProductId is set, OnInitialized fixes the request's product id and code and the
 * model select is disabled; otherwise the code starts at "0" and the user picks a model from the
 * catalog. Blazor runs OnInitialized before OnInitializedAsync, which loads and sorts the catalog
 * and then replaces the "0" placeholder with the first entry's code. The render tree is built by
 * hand: it binds the request DTO's description and product code and keeps the chosen files. Save
 * sends the first file with the request DTO, shows a toast and closes the modal on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Allanor.WaveManager.Shared.DTO.Catalogs;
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
using System.Threading.Tasks;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.DatabaseServices;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;

namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents
{
    public class ReferenceConfigurationCreationComponent :ComponentBase
    {
        #region inject
        [CascadingParameter]
        private BlazoredModalInstance _blazoredModalInstance { get; set; }
        [Parameter]
        public string ProductId { get; set; }
        [Parameter]
        public int ProductCode { get; set; }
        [Inject]
        private IStringLocalizer<ReferenceConfigurationCreationComponent> _localize { get; set; }
        [Inject]
        private IToastService _toastService { get; set; }
        [Inject]
        private ReferenceConfigurationService _referenceConfigurationService { get; set; }
        [Inject]
        private CatalogService _catalogService { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        #endregion

        /// <summary>
        /// The EditForm model; the init methods fill its defaults, the input bindings write to it,
        /// and it is sent as is on save.
        /// </summary>
        UploadReferenceConfigurationRequestDTO _uploadReferenceConfigurationRequestDTO = new();

        /// <summary>
        /// Starts empty so the option loop renders no entries until the catalog has loaded.
        /// </summary>
        CatalogDTO[] _currentCatalogDTOs = new CatalogDTO[0];
        protected override async Task OnInitializedAsync()
        {
            var catalog = await _catalogService.GetAllItemsAPI();
            // Sorts in place with CatalogComparer; this order sets the option order and decides
            // which entry counts as first below.
            System.Array.Sort(catalog, new CatalogComparer());
            _currentCatalogDTOs = catalog.ToArray();
            // In model mode, align the bound code with the option the list displays first.
            if (ProductId == null && _currentCatalogDTOs.Length > 0 && _uploadReferenceConfigurationRequestDTO.ProductCode == "0")
                _uploadReferenceConfigurationRequestDTO.ProductCode = Convert.ToString(_currentCatalogDTOs[0].Code);
        }
        
        /// <summary>
        /// In product mode the numeric code becomes text, for example 12 becomes "12", to match the
        /// string the select binds to. Model mode sets "0" as a placeholder that OnInitializedAsync
        /// swaps for a real catalog code.
        /// </summary>
        protected override void OnInitialized()
        {
            if(ProductId != null)
            {
                _uploadReferenceConfigurationRequestDTO.ProductId = ProductId;
                _uploadReferenceConfigurationRequestDTO.ProductCode = ProductCode.ToString();
                _uploadReferenceConfigurationRequestDTO.Description = _localize["New product reference configuration"];
            }
            else
            {
                _uploadReferenceConfigurationRequestDTO.ProductCode = "0";
                _uploadReferenceConfigurationRequestDTO.Description = _localize["New model reference configuration"];
            }
        }
        
        /// <summary>
        /// Returns without a message when no file has been chosen; when several were picked, only
        /// the first is uploaded.
        /// </summary>
        public async void OnSaveClicked(MouseEventArgs args)
        {
            
            var file = _files?.FirstOrDefault();
            if(file == null)
            {
                return;
            }
            
            var res = await _referenceConfigurationService.CreateModelReferenceConfigurationAPI(file, _uploadReferenceConfigurationRequestDTO);
            // The trailing else pairs with the outer null check, giving three outcomes: created,
            // server error, and no response.
            if(res != null)
                if(res.IsCreated)
                {
                    _toastService.ShowSuccess(_localize["A new reference configuration has been created."]);
                    await _blazoredModalInstance.CloseAsync();
                }
                else
                {
                    // The server message is concatenated into the localizer key, so unless a
                    // resource exists for that exact text the localizer returns the combined text
                    // unchanged.
                    _toastService.ShowError(_localize["An error has occured, error : " +res.ErrorMessage]);
                }
            else    
                _toastService.ShowError(_localize["No response from server"]);
        }
        /// <summary>
        /// Null until the user picks a file; each new selection replaces the previous list.
        /// </summary>
        private IReadOnlyList<IBrowserFile> _files;

        private string _fileName;
        private void OnFileSelected(InputFileChangeEventArgs e)
        {
            _files = e.GetMultipleFiles();
            // The label shows the file name for one file and a count otherwise, for example "3
            // files".
            _fileName = _files.Count == 1 ? _files[0].Name : $"{_files.Count} files";
        }

        /// <summary>
        /// Sequence numbers are fixed constants per source position so the renderer's diff can
        /// match frames between renders; nested fragments carry on the same numbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");

            builder.OpenComponent<EditForm>(1);
            builder.AddAttribute(2, "Model", _uploadReferenceConfigurationRequestDTO);
            // The EditContext argument is not used; the fields bind straight to the request DTO.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenElement(4, "div");

                formBuilder.OpenComponent<FieldSetComponent>(5);
                formBuilder.AddAttribute(6, "Label", (string)_localize["Description"]);
                formBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(descriptionBuilder =>
                {
                    descriptionBuilder.OpenComponent<InputTextArea>(8);
                    descriptionBuilder.AddAttribute(9, "class", "form-control");
                    descriptionBuilder.AddAttribute(10, "Value", _uploadReferenceConfigurationRequestDTO.Description);
                    descriptionBuilder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(value => _uploadReferenceConfigurationRequestDTO.Description = value)));
                    // Value, ValueChanged and ValueExpression together form the manual version of
                    // two-way binding; input components need ValueExpression to identify the bound
                    // field.
                    descriptionBuilder.AddAttribute(12, "ValueExpression", (Expression<Func<string>>)(() => _uploadReferenceConfigurationRequestDTO.Description));
                    descriptionBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<FieldSetComponent>(14);
                formBuilder.AddAttribute(15, "Label", (string)_localize["Models"]);
                formBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(modelBuilder =>
                {
                    modelBuilder.OpenComponent<InputSelect<string>>(17);
                    modelBuilder.AddAttribute(18, "class", "form-select");
                    // In product mode the code comes from the parameter, so the select is locked.
                    modelBuilder.AddAttribute(19, "disabled", ProductId != null);
                    // The selected option is the one whose value string equals this code; the "0"
                    // placeholder matches no option until the catalog code replaces it.
                    modelBuilder.AddAttribute(20, "Value", _uploadReferenceConfigurationRequestDTO.ProductCode);
                    modelBuilder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(value => _uploadReferenceConfigurationRequestDTO.ProductCode = value)));
                    modelBuilder.AddAttribute(22, "ValueExpression", (Expression<Func<string>>)(() => _uploadReferenceConfigurationRequestDTO.ProductCode));
                    modelBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(optionBuilder =>
                    {
                        foreach (var catalog in _currentCatalogDTOs)
                        {
                            optionBuilder.OpenElement(24, "option");
                            // The numeric code is rendered as text, which is the same string
                            // Convert.ToString gives, so the bound value matches.
                            optionBuilder.AddAttribute(25, "value", catalog.Code);
                            optionBuilder.AddContent(26, catalog.Model);
                            optionBuilder.CloseElement();
                        }
                    }));
                    modelBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<FieldSetComponent>(28);
                formBuilder.AddAttribute(29, "Label", (string)_localize["upload a file (.bin)"]);
                formBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(fileBuilder =>
                {
                    fileBuilder.OpenElement(31, "div");
                    fileBuilder.AddAttribute(32, "class", "input-group");
                    fileBuilder.OpenElement(33, "div");
                    fileBuilder.AddAttribute(34, "class", "custom-file");
                    fileBuilder.OpenComponent<InputFile>(35);
                    fileBuilder.AddAttribute(36, "class", "custom-file-input");
                    fileBuilder.AddAttribute(37, "aria-describedby", "inputGroupFileAddon01");
                    // Several files may be selected, though save only sends the first.
                    fileBuilder.AddAttribute(38, "multiple", true);
                    fileBuilder.AddAttribute(39, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                    fileBuilder.CloseComponent();
                    fileBuilder.OpenElement(41, "label");
                    fileBuilder.AddAttribute(42, "class", "custom-file-label");
                    fileBuilder.AddAttribute(43, "style", "overflow: hidden;");
                    // Empty until a file has been chosen, because _fileName is null.
                    fileBuilder.AddContent(44, _fileName);
                    fileBuilder.CloseElement();
                    fileBuilder.CloseElement();
                    fileBuilder.CloseElement();
                }));
                formBuilder.CloseComponent();

                formBuilder.CloseElement();
            }));
            builder.CloseComponent();

            // The button sits outside the EditForm, so clicking it calls OnSaveClicked directly
            // without submitting or validating the form.
            builder.OpenElement(46, "div");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "float-right");
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
            builder.AddAttribute(51, "class", "btn btn-primary");
            builder.AddContent(52, (string)_localize["Save"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
