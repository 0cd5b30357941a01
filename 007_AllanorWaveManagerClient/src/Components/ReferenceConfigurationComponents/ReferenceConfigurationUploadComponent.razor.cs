/*
 * Lets the user pick one model reference configuration, upload it to a set of products, and see a
 * result for each product in a table. OnInitializedAsync builds one pre-selected row view model
 * per Products entry, then loads the client colour settings and the reference configurations whose
 * ProductId is null. Until that list arrives, BuildRenderTree shows only a spinner. The select
 * element writes the chosen id into the shared upload view model and the row checkboxes write
 * IsSelected; OnStartClicked reads both, sends one upload request and writes each row's Result.
 * The render tree is built by hand, and each helper method uses its own fixed range of sequence
 * numbers.
 */
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Helpers;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;


namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents
{
    public class ReferenceConfigurationUploadComponent : ComponentBase
    {
        /// <summary>
        /// Column titles, also used as localization keys. Their order must match the cells array in
        /// BuildProductRow, and they follow one unlabeled checkbox column.
        /// </summary>
        private static readonly string[] _tableHeaders = { "Model", "Product Id", "Description", "IPv4 Address", "Firmware", "Result" };

        [Parameter]
        public ProductDTO[] Products { get; set; }

        [Inject]
        private IStringLocalizer<ReferenceConfigurationUploadComponent> _localize { get; set; }

        [Inject]
        private ReferenceConfigurationService _referenceConfigurationService { get; set; }

        [Inject]
        private ClientSettingService _clientSettingService { get; set; }

        private ClientSettingDTO _clientSettingDTO;
        /// <summary>
        /// Holds only model-level configurations, those with no ProductId. It stays null until
        /// initialization finishes, and BuildRenderTree treats null as still loading.
        /// </summary>
        private List<ReferenceConfigurationDTO> _currentModelReferenceConfigurationDTOs;

        protected async override Task OnInitializedAsync()
        {
            // Every product starts selected. Products must be set before initialization, because
            // Select on a null array throws. Unreachable products are unchecked later, during
            // rendering.
            _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs = Products.Select(p => new ProductReferenceConfigurationVM(p) { IsSelected = true }).ToList();

            // Blazor renders once while this first await is pending, which is when the spinner
            // appears.
            _clientSettingDTO = await _clientSettingService.GetCurrentItemAsync();
            var referenceConfigurationDTOs = await _referenceConfigurationService.GetAllItemsAsync();
            _currentModelReferenceConfigurationDTOs = referenceConfigurationDTOs.Where(config => config.ProductId == null)?.ToList() ?? new List<ReferenceConfigurationDTO>();
        }

        /// <summary>
        /// A field initializer runs before OnInitializedAsync, so this view model already exists
        /// when initialization fills its product list.
        /// </summary>
        private ReferenceConfigurationUploadVM _referenceConfigurationUploadVM = new ReferenceConfigurationUploadVM();


        private void OnReferenceConfigurationChanged(ChangeEventArgs e)
        {
            // The placeholder option has the value Select but is disabled. Change events therefore
            // come from the real options, whose values are configuration ids.
            _referenceConfigurationUploadVM.ReferenceConfigurationId = int.Parse((string)e.Value);
        }

        /// <summary>
        /// Marks the selected rows as in progress and sends a single request covering all of them.
        /// It then writes each row's Result from the response, or a shared failure text if no
        /// response came back.
        /// </summary>
        private async Task OnStartClicked()
        {

            foreach (var product in _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs)
            {
                if (product.IsSelected)
                {
                    product.Result = _localize["In progress..."].Value;
                }
            }
            // Pushes the in-progress text to the screen before the await. Without it, that text
            // would appear only together with the final results.
            StateHasChanged();
            // Only checked rows are sent. The configuration id is whatever the select last set, or
            // the view model's initial value if the user never picked one.
            var response = await _referenceConfigurationService.UploadProductReferenceConfigurationAPI(new()
            {
                ProductIds = _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs.Where(p => p.IsSelected).Select(p => p.ProductId).ToArray(),
                ReferenceConfigurationId = _referenceConfigurationUploadVM.ReferenceConfigurationId
            });
            // A null response is treated as a failed request, and every selected row gets the same
            // message.
            if (response == null)
            {
                foreach (var product in _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs)
                {
                    if (product.IsSelected)
                    {
                        product.Result = _localize["Cannot send the upload request to the server..."].Value;
                    }
                }
            }

            else
            {
                // Each server entry is matched to a row by ItemId, and entries with no matching
                // row are ignored. Selected rows the server does not report keep the text In
                // progress.
                response.UpdateOperationResponses.ToList().ForEach(response =>
                {
                    var validationDescription = _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs.FirstOrDefault(p => p.ProductId == response.ItemId);
                    if (validationDescription != null)
                    {
                        if (response.IsUpdated)
                        {
                            validationDescription.Result = _localize["Success"].Value;
                        }
                        else
                        {
                            // The server's error text is shown as is, without localization.
                            validationDescription.Result = response.ErrorMessage;
                        }
                    }
                });
            }
            StateHasChanged();
        }
        /// <summary>
        /// Maps a product state to the text colour set in the client settings. The first render
        /// happens before the settings load, so a null check is needed there.
        /// </summary>
        private string GetFrontColor(EProductState State)
        {
            if (_clientSettingDTO != null)
            {
                switch (State)
                {
                    case EProductState.Ok:
                        return _clientSettingDTO.OnlineColor;
                    case EProductState.Unreachable:
                        return _clientSettingDTO.UnreachableColor;
                    case EProductState.Configured:
                        return _clientSettingDTO.ConfiguredColor;
                    case EProductState.New:
                        return _clientSettingDTO.WaitingForConnectionColor;
                    case EProductState.Warning:
                        return _clientSettingDTO.WarningColor;
                    default:
                        break;
                }
            }
            // Returned when the settings are missing or the state has no mapping. The row style
            // then ends up as "color:" with no value, which leaves the default colour.
            return "";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.AddContent(2, _localize["Upload a model reference configuration file for the selected products"].Value);
            builder.CloseElement();

            // Leaves the render early, so the table and the Start button are absent while loading.
            if (_currentModelReferenceConfigurationDTOs == null)
            {
                builder.OpenComponent<SpinnerComponent>(3);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid p-0 mb-3");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row mb-2 d-flex align-items-center");
            // An empty list shows a message in place of the selector, but the table and the Start
            // button still render.
            if (!_currentModelReferenceConfigurationDTOs.Any())
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "v-center col-12");
                builder.OpenElement(10, "h4");
                builder.AddContent(11, _localize["No model reference configuration found"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                BuildReferenceConfigurationSelector(builder);
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tablecontainer");
            builder.OpenElement(14, "table");
            builder.AddAttribute(15, "class", "table table-sm m-0");
            BuildTableHeader(builder);
            builder.OpenElement(16, "tbody");
            foreach (var itm in _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs)
            {
                BuildProductRow(builder, itm);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "btn btn-primary");
            // The callback is bound to this component, so Blazor re-renders it after the async
            // handler completes.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartClicked));
            builder.AddContent(22, _localize["Start"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildReferenceConfigurationSelector(RenderTreeBuilder builder)
        {
            builder.OpenElement(30, "div");
            builder.OpenElement(31, "label");
            builder.AddContent(32, _localize["Select a model reference configuration file"].Value);
            builder.CloseElement();
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "custom-file");
            builder.OpenElement(35, "select");
            builder.AddAttribute(36, "class", "custom-select");
            builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnReferenceConfigurationChanged));
            builder.AddAttribute(38, "title", "A reference configuration file is required ");
            builder.OpenElement(39, "option");
            builder.AddAttribute(40, "value", "Select");
            // The placeholder is selected at first, so no id is set until the user picks an
            // option.
            builder.AddAttribute(41, "selected");
            builder.AddAttribute(42, "disabled", "disabled");
            builder.AddContent(43, "(Choose a reference configuration file)");
            builder.CloseElement();
            foreach (var config in _currentModelReferenceConfigurationDTOs)
            {
                builder.OpenElement(44, "option");
                // The option value is the configuration Id, which OnReferenceConfigurationChanged
                // parses back into an int.
                builder.AddAttribute(45, "value", config.Id);
                builder.AddContent(46, config.ProductModel);
                builder.AddContent(47, " (");
                builder.AddContent(48, config.Description);
                builder.AddContent(49, ")");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildTableHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(60, "thead");
            builder.AddAttribute(61, "class", "thead-light");
            builder.OpenElement(62, "tr");
            builder.OpenElement(63, "th");
            // Empty header cell above the checkbox column.
            builder.CloseElement();
            foreach (var header in _tableHeaders)
            {
                builder.OpenElement(64, "th");
                builder.AddContent(65, _localize[header].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildProductRow(RenderTreeBuilder builder, ProductReferenceConfigurationVM itm)
        {
            builder.OpenElement(80, "tr");
            builder.AddAttribute(81, "style", "color:" + GetFrontColor(itm.State));
            // This runs on every render. If the user ticks an unreachable product, the next render
            // unchecks it again, so it is never part of an upload.
            if (itm.State == EProductState.Unreachable)
            {
                itm.IsSelected = false;
            }
            builder.OpenElement(82, "td");
            builder.OpenElement(83, "input");
            builder.AddAttribute(84, "type", "checkbox");
            builder.AddAttribute(85, "checked", BindConverter.FormatValue(itm.IsSelected));
            // Together with SetUpdatesAttributeName, this gives two-way binding of the checkbox to
            // IsSelected, the same as @bind on a checkbox.
            builder.AddAttribute(86, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => itm.IsSelected = value, itm.IsSelected));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            // Cell order matches _tableHeaders. Result is filled in by OnStartClicked.
            object[] cells = { itm.Model, itm.ProductId, itm.Description, itm.IPAddress, itm.FirmwareVersion, itm.Result };
            foreach (var cell in cells)
            {
                // The same sequence number is reused on each loop pass. Blazor's diffing expects a
                // sequence number to stay constant for a given position in the code.
                builder.OpenElement(87, "td");
                builder.AddContent(88, cell);
                builder.CloseElement();
            }
            builder.CloseElement();
        }


    }
}
