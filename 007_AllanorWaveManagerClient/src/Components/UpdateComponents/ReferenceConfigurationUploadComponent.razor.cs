/*
 * Lets the user pick a model reference configuration (one with no ProductId) and schedule
 * configuration file updates for a set of products, showing a status for each product.
 * OnInitializedAsync builds one row view model per product, all selected, then loads the client
 * settings and the model configurations. BuildRenderTree shows a spinner until that list is
 * loaded, then the configuration selector, the product table and the Start button. The select
 * handler stores the chosen configuration id in the shared view model. OnStartClicked sends one
 * request for all selected rows and maps the per-product answers back onto the rows by ProductId.
 */
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Threading.Tasks;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using System.Collections.Generic;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.DTO.NetworkItems;

using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public class ReferenceConfigurationUploadComponent : ComponentBase
    {
        /// <summary>
        /// Added as an attribute to every rendered element, and inside the raw header markup, so
        /// that scoped CSS rules for this component match only its own elements.
        /// </summary>
        private const string CssScope = "b-ykfjrzo957";

        /// <summary>
        /// Shared state for rendering, the select handler and OnStartClicked: the product rows and
        /// the chosen reference configuration id.
        /// </summary>
        ReferenceConfigurationUploadVM _referenceConfigurationUploadVM = new ReferenceConfigurationUploadVM();

        /// <summary>
        /// Read only in OnInitializedAsync, so the rows are built once and are not rebuilt if the
        /// parent later passes a different array.
        /// </summary>
        [Parameter]
        public ProductDTO[] Products { get; set; }

        /// <summary>
        /// Stays null until loaded; GetProductStateColor returns an empty colour while it is null.
        /// </summary>
        private ClientSettingDTO _currentClientSettingDTO;

        [Inject]
        private IStringLocalizer<ReferenceConfigurationUploadComponent> _localize { get; set; }
        [Inject]
        ReferenceConfigurationService _referenceConfigurationService { get; set; }

        [Inject]
        ConfigurationFileUpdateService _configurationFileUpdateService { get; set; }

        [Inject]
        ClientSettingService _clientSettingService { get; set; }

        [Inject]
        IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Null means still loading, and BuildRenderTree shows a spinner; an empty list means
        /// loaded with nothing to offer. It holds only configurations whose ProductId is null.
        /// </summary>
        List<ReferenceConfigurationDTO> _currentModelReferenceConfigurationDTOs;

        protected override async Task OnInitializedAsync()
        {

            // Every product starts selected; rows for unreachable products are unselected later,
            // during rendering.
            _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs = Products.Select((p) =>
            {
                return new ProductReferenceConfigurationVM(p)
                {
                    IsSelected = true
                };
            }).ToList();

            // A render can happen between these awaits, but the spinner stays because the
            // configuration list is assigned only after both calls have completed.
            _currentClientSettingDTO = await _clientSettingService.GetCurrentItemAsync();

            _currentModelReferenceConfigurationDTOs = (await _referenceConfigurationService.GetAllItemsAsync()).Where(config => config.ProductId == null)?.ToList() ?? new();
        }



        /// <summary>
        /// The option value is the configuration Id rendered as text, so it is parsed back to an
        /// int. This is the only place the chosen id is set; until the user makes a choice, the
        /// view model keeps its initial value.
        /// </summary>
        private void OnReferenceConfigurationChanged(ChangeEventArgs e)
        {
            _referenceConfigurationUploadVM.ReferenceConfigurationId = int.Parse((string)e.Value);
        }


        /// <summary>
        /// Runs in three steps: mark the selected rows as in progress, send one request, then write
        /// each product's outcome into its row.
        /// </summary>
        private async Task OnStartClicked()
        {

            foreach (var currentProductReferenceConfigurationVM in _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs)
            {

                if (currentProductReferenceConfigurationVM.IsSelected)
                {
                    currentProductReferenceConfigurationVM.Result = _localize["In progress..."];
                }
            }

            // Renders now so that "In progress..." is visible while the server request is awaited.
            StateHasChanged();

            // The product ids come from IsSelected at click time, so unreachable rows, which
            // rendering has already cleared, are not sent.
            var response = await _configurationFileUpdateService.CreateConfigurationFileUpdatesAPI(new SharedConfigurationFileUpdateRequestDTO()
            {
                ProductIds = _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs.Where(p => p.IsSelected).Select(p => p.ProductId)
                .ToArray(),
                Data = new ConfigurationFileUpdateRequestDTO()
                {
                    ReferenceConfigurationId = _referenceConfigurationUploadVM.ReferenceConfigurationId
                }
            });

            // A null response is treated as a failure of the whole request, and every selected row
            // gets the same message.
            if (response != null)
            {
                // Each answer is matched to a row where ProductId equals ItemId; answers with no
                // matching row are ignored. Selected rows with no answer keep "In progress...".
                // For example, if products 5 and 7 are sent and only 5 comes back with IsCreated
                // set, row 5 shows the scheduled message and row 7 is unchanged.
                response.CreateOperationResponses.ToList().ForEach((response) =>
                {

                    var currentProductReferenceConfigurationVM = _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs
                    .FirstOrDefault((p) => p.ProductId == response.ItemId);

                    if (currentProductReferenceConfigurationVM != null)
                    {
                        if (response.IsCreated)
                        {
                            currentProductReferenceConfigurationVM.Result = _localize["A configuration file update is scheduled"];
                        }
                        else
                        {
                            // The server's error text is shown as it is, without localization.
                            currentProductReferenceConfigurationVM.Result = response.ErrorMessage;
                        }
                    }

                });

            }
            else
            {
                foreach (var currentProductReferenceConfigurationVM in _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs)
                {

                    if (currentProductReferenceConfigurationVM.IsSelected)
                    {
                        currentProductReferenceConfigurationVM.Result = _localize["Cannot send the upload request to the server..."];
                    }
                }
            }

            // Renders the final result text for each row.
            StateHasChanged();

        }

        /// <summary>
        /// Delegates to the static ClientSettingService helper using the loaded settings. Before
        /// they load, it returns an empty string, so the row style becomes "color:" with no value
        /// and the default text colour applies.
        /// </summary>
        string GetProductStateColor(EProductState state)
        {
            if (_currentClientSettingDTO != null)
            {
                return ClientSettingService.GetProductStateColor(_currentClientSettingDTO, state);
            }
            return "";
        }

        /// <summary>
        /// The sequence numbers are fixed per source position so the renderer can match elements
        /// across renders. Elements inside the loops reuse the same numbers on every iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.AddAttribute(2, CssScope);
            builder.AddContent(3, (string)_localize["Upload a model reference configuration file for the selected products"]);
            builder.CloseElement();

            // Returns early, so the table and the Start button are not rendered until the
            // configuration list has loaded.
            if (_currentModelReferenceConfigurationDTOs == null)
            {
                builder.OpenComponent<SpinnerComponent>(123);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid p-0 mb-3");
            builder.AddAttribute(6, CssScope);
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row mb-2 d-flex align-items-center");
            builder.AddAttribute(9, CssScope);

            // With no model configurations, a message replaces the selector; the product table and
            // the Start button still render below it.
            if (!_currentModelReferenceConfigurationDTOs.Any())
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "v-center col-12");
                builder.AddAttribute(12, CssScope);
                builder.OpenElement(13, "h4");
                builder.AddAttribute(14, CssScope);
                builder.AddContent(15, (string)_localize["No model reference configuration found"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, CssScope);

                builder.OpenElement(18, "label");
                builder.AddAttribute(19, CssScope);
                builder.AddContent(20, (string)_localize["Select a model reference configuration file"]);
                builder.CloseElement();

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "custom-file");
                builder.AddAttribute(24, CssScope);

                builder.OpenElement(25, "select");
                builder.AddAttribute(26, "class", "form-select form-select");
                builder.AddAttribute(27, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnReferenceConfigurationChanged));
                builder.AddAttribute(28, "title", "A reference configuration file is required ");
                builder.AddAttribute(29, CssScope);

                // The placeholder option is selected at first and disabled, so it cannot be picked
                // again once a real configuration has been chosen.
                builder.OpenElement(30, "option");
                builder.AddAttribute(31, "value", "Select");
                builder.AddAttribute(32, "selected");
                builder.AddAttribute(33, "disabled", "disabled");
                builder.AddAttribute(34, CssScope);
                builder.AddContent(35, "(Choose a reference configuration file)");
                builder.CloseElement();

                // Each option shows "ProductModel (Description)" and carries the Id as its value,
                // which OnReferenceConfigurationChanged parses.
                foreach (var referenceConfiguration in _currentModelReferenceConfigurationDTOs)
                {
                    builder.OpenElement(36, "option");
                    builder.AddAttribute(37, "value", referenceConfiguration.Id);
                    builder.AddAttribute(38, CssScope);
                    builder.AddContent(39, referenceConfiguration.ProductModel);
                    builder.AddContent(40, " (");
                    builder.AddContent(41, referenceConfiguration.Description);
                    builder.AddContent(42, ")");
                    builder.CloseElement();
                }

                // Closes the select, the custom-file div and the wrapper div, in that order.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the row and container divs opened before the branch; both branches rely on
            // these two closes.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "tablecontainer");
            builder.AddAttribute(45, CssScope);
            builder.OpenElement(46, "table");
            builder.AddAttribute(47, "class", "table table-sm m-0");
            builder.AddAttribute(48, CssScope);

            builder.OpenElement(49, "thead");
            builder.AddAttribute(50, "class", "thead-light");
            builder.AddAttribute(51, CssScope);
            builder.OpenElement(52, "tr");
            builder.AddAttribute(53, CssScope);
            builder.AddMarkupContent(54, "<th " + CssScope + "></th>");

            builder.OpenElement(55, "th");
            builder.AddAttribute(56, CssScope);
            builder.AddContent(57, (string)_localize["Model"]);
            builder.CloseElement();

            builder.OpenElement(59, "th");
            builder.AddAttribute(60, CssScope);
            builder.AddContent(61, (string)_localize["Product Id"]);
            builder.CloseElement();

            builder.OpenElement(63, "th");
            builder.AddAttribute(64, CssScope);
            builder.AddContent(65, (string)_localize["Description"]);
            builder.CloseElement();

            builder.OpenElement(67, "th");
            builder.AddAttribute(68, CssScope);
            builder.AddContent(69, (string)_localize["IPv4 Address"]);
            builder.CloseElement();

            builder.OpenElement(71, "th");
            builder.AddAttribute(72, CssScope);
            builder.AddContent(73, (string)_localize["Firmware"]);
            builder.CloseElement();

            builder.OpenElement(75, "th");
            builder.AddAttribute(76, CssScope);
            builder.AddContent(77, (string)_localize["Result"]);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(79, "tbody");
            builder.AddAttribute(80, CssScope);

            foreach (var itm in _referenceConfigurationUploadVM.ProductReferenceConfigurationVMs)
            {
                builder.OpenElement(81, "tr");
                // Colours the whole row according to the product state, using the colours from the
                // client settings.
                builder.AddAttribute(82, "style", "color:" + GetProductStateColor(itm.State));
                builder.AddAttribute(83, CssScope);

                // Runs on every render before the checkbox value is written, so if the user ticks
                // an unreachable product, the next render clears the tick again.
                if (itm.State == EProductState.Unreachable)
                {
                    itm.IsSelected = false;
                }

                builder.OpenElement(84, "td");
                builder.AddAttribute(85, CssScope);
                builder.OpenElement(86, "input");
                builder.AddAttribute(87, "type", "checkbox");
                // Two-way binding: the checked attribute is formatted from IsSelected, and the
                // change binder writes the new value back to that row's view model.
                builder.AddAttribute(88, "checked", BindConverter.FormatValue(itm.IsSelected));
                builder.AddAttribute(89, "onchange", EventCallback.Factory.CreateBinder<bool>(this, value => itm.IsSelected = value, itm.IsSelected));
                // Tells the renderer that the browser updates the checked attribute itself, so the
                // rendered value stays in step with the user's clicks.
                builder.SetUpdatesAttributeName("checked");
                builder.AddAttribute(90, CssScope);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(92, "td");
                builder.AddAttribute(93, CssScope);
                builder.AddContent(94, itm.Hostname);
                builder.CloseElement();

                builder.OpenElement(96, "td");
                builder.AddAttribute(97, CssScope);
                builder.AddContent(98, itm.ProductId);
                builder.CloseElement();

                builder.OpenElement(100, "td");
                builder.AddAttribute(101, CssScope);
                builder.AddContent(102, itm.Description);
                builder.CloseElement();

                builder.OpenElement(104, "td");
                builder.AddAttribute(105, CssScope);
                builder.AddContent(106, itm.IPAddress);
                builder.CloseElement();

                builder.OpenElement(108, "td");
                builder.AddAttribute(109, CssScope);
                builder.AddContent(110, itm.FirmwareVersion);
                builder.CloseElement();

                builder.OpenElement(112, "td");
                builder.AddAttribute(113, CssScope);
                // Shows the status text that OnStartClicked writes for this row.
                builder.AddContent(114, itm.Result);
                builder.CloseElement();

                builder.CloseElement();
            }

            // Closes the tbody, the table and the table container div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "mt-3 d-flex justify-content-center");
            builder.AddAttribute(117, CssScope);
            builder.OpenElement(118, "button");
            builder.AddAttribute(119, "class", "btn btn-primary");
            // As an EventCallback whose receiver is this component, the click also triggers a
            // re-render once OnStartClicked completes.
            builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartClicked));
            builder.AddAttribute(121, CssScope);
            builder.AddContent(122, (string)_localize["Start"]);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
