using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    /// <summary>
    /// Component allowing to update wireless elements of the selected model and apply them to impacted products
    /// </summary>
    public partial class WirelessElementUpdateComponent : BaseUpdateComponent
    {
        /// <summary>
        /// Service that creates the update requests.
        /// </summary>
        [Inject]
        private WirelessElementUpdateService _wirelessElementUpdateService { get; set; } = default!;

        /// <summary>
        /// Service that reads the wireless elements of each product.
        /// </summary>
        [Inject]
        private WirelessElementService _wirelessElementService { get; set; } = default!;

        // Multiple update view model
        private WirelessElementUpdateVM _wirelessElementUpdateVM = default!;

        protected override async Task OnInitializedAsync()
        {
            // The base task is not awaited, so the base initialization may still be running while
            // this method continues.
            base.OnInitializedAsync();

            // Create a new update model for wireless elements
            _wirelessElementUpdateVM = new(_localize);

            // Create the form Edit Context based on the update model that has been created
            _editContext = new EditContext(_wirelessElementUpdateVM);

            // Select wireless elements from data of impacted products
            var productItemIds = _productUpdateVMs.Select(p => p.ProductId);
            // Elements from every impacted product are merged, so each filter list offers the
            // values found on any product; Distinct removes repeats across products.
            List<WirelessElementDTO> selectProductWirelessElements = new();
            foreach (string itemId in productItemIds)
            {
                // One request per product, awaited in turn, so load time grows with the number of
                // impacted products.
                selectProductWirelessElements.AddRange(await _wirelessElementService.GetFilteredProductItemsAPI(itemId));
            }

            // Initialize each field
            _wirelessElementUpdateVM.Filter.LabelFilterEntries = selectProductWirelessElements.Select(we => we.Label).Distinct().ToList();
            // When the products have no wireless elements, every filter falls back to the string,
            // enum or int default.
            _wirelessElementUpdateVM.Filter.Label = _wirelessElementUpdateVM.Filter.LabelFilterEntries.FirstOrDefault() ?? string.Empty;
            
            _wirelessElementUpdateVM.Filter.StateFilterEntries = selectProductWirelessElements.Select(we => we.State).Distinct().ToList();
            _wirelessElementUpdateVM.Filter.State = _wirelessElementUpdateVM.Filter.StateFilterEntries.FirstOrDefault();

            _wirelessElementUpdateVM.Filter.BandFilterEntries = selectProductWirelessElements.Select(we => we.Band).Distinct().ToList();
            _wirelessElementUpdateVM.Filter.Band = _wirelessElementUpdateVM.Filter.BandFilterEntries.FirstOrDefault();

            _wirelessElementUpdateVM.Filter.WiFiModeFilterEntries = selectProductWirelessElements.Select(we => we.WiFiMode).Distinct().ToList();
            // A value of 0 in the primary channel list is shown as "Automatic" in the selector.
            _wirelessElementUpdateVM.Filter.WiFiMode = _wirelessElementUpdateVM.Filter.WiFiModeFilterEntries.FirstOrDefault();

            _wirelessElementUpdateVM.Filter.ChannelWidthFilterEntries = selectProductWirelessElements.Select(we => we.ChannelWidth).Distinct().ToList();
            _wirelessElementUpdateVM.Filter.ChannelWidth = _wirelessElementUpdateVM.Filter.ChannelWidthFilterEntries.FirstOrDefault();

            _wirelessElementUpdateVM.Filter.PrimaryChannelFilterEntries = selectProductWirelessElements.Select(we => we.PrimaryChannel).Distinct().ToList();
            _wirelessElementUpdateVM.Filter.PrimaryChannel = _wirelessElementUpdateVM.Filter.PrimaryChannelFilterEntries.FirstOrDefault();
            
            // Initialize data
            await InitializeData();
        }



        /// <summary>
        /// Retrieve wireless elements that matches filtering fields and then send update requests to all corresponding products
        /// </summary>
        /// <returns></returns>
        public override async Task SendUpdateRequests()
        {
            // Only products whose checkbox is ticked are targeted, so an empty selection sends an
            // empty product list.
            var multipleUpdateRequest = new SharedFilteredWirelessElementUpdateRequestDTO()
            {
                ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
                PredictedDateTime_Utc = _wirelessElementUpdateVM.PredictedDateTime?.ToUniversalTime(),
                Filters = _wirelessElementUpdateVM.Filter.GetFilterFields(),
                FilterLogicalOperator = EUpdateFilterLogicalOperator.And,
                Data = _wirelessElementUpdateVM.Data.GetUpdateRequestDTO()
            };

            // The server applies the settings to the elements matching the selected filters; each
            // product's result is shown through HandleCreationResponses.
            var creationResults = await _wirelessElementUpdateService.CreateWirelessElementUpdatesAPI(multipleUpdateRequest);
            HandleCreationResponses(creationResults);
        }



        /// <summary>
        /// Initialize update view model
        /// </summary>
        /// <returns></returns>
        private async Task InitializeData()
        {
            // Retrieve wireless element
            WirelessElementDTO? wirelessElement = null;
            // Current values are prefilled only when exactly one product is impacted; with several
            // products the settings keep their view model defaults.
            if (_productUpdateVMs.Count == 1) // initialize data with selected wireless element label
            {
                var productUpdateVM = _productUpdateVMs.First();
                // Only the first element whose label equals the current label filter is used; if
                // none matches, the settings are left as they were.
                wirelessElement = (await _wirelessElementService.GetFilteredProductItemsAPI(productUpdateVM.ProductId)).Where(e => e.Label == _wirelessElementUpdateVM.Filter.Label).FirstOrDefault();
            }

            // Update field with retrieved wireless element
            if (wirelessElement is not null)
            {
                // The copied values become the starting point of the new settings, so the user
                // edits from the element's present configuration.
                _wirelessElementUpdateVM.Data.State = wirelessElement.State;
                _wirelessElementUpdateVM.Data.Band = wirelessElement.Band;
                _wirelessElementUpdateVM.Data.WiFiMode = wirelessElement.WiFiMode;
                _wirelessElementUpdateVM.Data.ChannelWidth = wirelessElement.ChannelWidth;
                _wirelessElementUpdateVM.Data.PrimaryChannel = wirelessElement.PrimaryChannel;
                _wirelessElementUpdateVM.Data.MaximalTransmitPower_dBm = wirelessElement.MaximalTransmitPower_dBm;
            }
        }
    }
}
