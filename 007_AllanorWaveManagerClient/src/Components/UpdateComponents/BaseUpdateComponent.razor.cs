using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.Constants;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    /// <summary>
    /// Update component logic
    /// </summary>
    public abstract class BaseUpdateComponent : WMComponentBase
    {
        /// <summary>
        /// Interval between two update state requests, in milliseconds
        /// </summary>
        private const int UPDATE_POOLING_INTERVALL_MS = 5000;

        /// <summary>
        /// Implementations send the requests for the selected products and are expected to pass the
        /// server reply to HandleCreationResponses, which starts the polling.
        /// </summary>
        public abstract Task SendUpdateRequests();

        /// <summary>
        /// Product that must be updated
        /// </summary>
        [Parameter]
        public ProductDTO[] Products { get; set; }

        /// <summary>
        /// localization for current page
        /// </summary>
        [Inject]
        protected IStringLocalizer<BaseUpdateComponent> _localize { get; set; }

        /// <summary>
        /// Component to display alert messages for user
        /// </summary>
        [Inject]
        protected IToastService _toastService { get; set; }

        /// <summary>
        /// Manages modal boxes
        /// </summary>
        [Inject]
        protected IModalService _modalService { get; set; }

        /// <summary>
        /// Manages update HTTP services
        /// </summary>
        [Inject]
        protected UpdateService _updateService { get; set; }

        /// <summary>
        /// Manages client setting HTTP services
        /// </summary>
        [Inject]
        protected ClientSettingService _clientSettingService { get; set; }


        private ClientSettingDTO _clientSettingDTO;

        /// <summary>
        /// Timer for managing update pooling
        /// </summary>
        private Timer _poolingTimer;

        /// <summary>
        /// ViewModels of products
        /// </summary>
        protected List<ProductUpdateVM> _productUpdateVMs;

        /// <summary>
        /// EditContext for update component
        /// </summary>
        protected EditContext _editContext;



        /// <summary>
        /// Builds the product ViewModels and loads the client settings
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Every product starts selected, so a submit without any change updates all of them;
            // Products must be set, as a null array throws here.
            _productUpdateVMs = Products.Select((ProductDTO p) => new ProductUpdateVM(p) { IsSelected = true }).ToList();
            // Until this returns, GetFrontColor gives an empty color for every state.
            _clientSettingDTO = await _clientSettingService.GetCurrentItemAsync();
        }
        /// <summary>
        /// Executes when form is submitted correcly
        /// </summary>
        protected async Task HandleValidSubmit()
        {
            if (_editContext.Validate())
            {
                if (await IsUpdateCompatibleAsync())
                {
                    if (await IsUpdateConfirmedAsync())
                    {
                        await StartUpdates();
                    }
                }
            }
        }
        /// <summary>
        /// Starts the update request
        /// </summary>
        public async Task StartUpdates()
        {
            foreach (ProductUpdateVM productUpdateVM in _productUpdateVMs)
            {
                if (productUpdateVM.IsSelected)
                {
                    productUpdateVM.UpdateId = null;
                    // The update identifier is cleared so that polling ignores these rows until
                    // the new creation response assigns fresh identifiers.
                    productUpdateVM.StateDetails = _localize["-"].Value;
                }
            }
            StateHasChanged();
            // Not awaited, so StartUpdates completes before the requests do, and an exception from
            // the requests is not seen by the caller.
            SendUpdateRequests();
        }
        /// <summary>
        /// Default implementation of IsUpdateCompatibleAsync
        /// </summary>
        /// <returns>Always returns true</returns>
        public virtual async Task<bool> IsUpdateCompatibleAsync()
        {
            return true;
        }

        /// <summary>
        /// Default implementation of IsUpdateConfirmedAsync
        /// </summary>
        /// <returns>Always returns true</returns>
        public virtual async Task<bool> IsUpdateConfirmedAsync()
        {
            return true;
        }
        /// <summary>
        /// Gets the staus color
        /// </summary>
        public string GetFrontColor(EProductState State)
        {
            if(_clientSettingDTO != null)
            {
                switch (State)
                {
                    case EProductState.Online:
                        return this._clientSettingDTO.OnlineColor;
                    case EProductState.Unreachable:
                        return this._clientSettingDTO.UnreachableColor;
                    case EProductState.Waiting:
                        return this._clientSettingDTO.WaitingForConnectionColor;
                    default:
                        return "";
                }
            }
            return "";
        }
        /// <summary>
        /// Handles responses from server
        /// </summary>
        /// <param name="responses">Responses to the update creation requests</param>
        protected void HandleCreationResponses(CreateMultipleOperationResponseDTO responses)
        {
            if (responses != null)
            {
                // Replies are matched to rows by product identifier; a reply for an unknown
                // product is skipped, and with duplicate identifiers only the first row is
                // updated.
                responses.CreateOperationResponses.ToList().ForEach(response =>
                {
                    ProductUpdateVM productUpdateVM = _productUpdateVMs.FirstOrDefault((ProductUpdateVM p) => p.ProductId == response.ForItemId);
                    if (productUpdateVM != null)
                    {
                        if (response.IsCreated)
                        {
                            // The server returns the identifier as text; a value that is not an
                            // integer leaves the row without an identifier, so polling never
                            // updates it.
                            if (int.TryParse(response.ItemId, out int updateId))
                            {
                                productUpdateVM.UpdateId = updateId;
                                productUpdateVM.StateDetails =  _localize["Scheduled"].Value;
                            }
                            else
                            {
                                productUpdateVM.StateDetails = _localize["Invalid update identifier..."].Value;
                            }

                        }
                        else
                        {
                            productUpdateVM.StateDetails = response.ErrorMessage;
                        }
                    }
                });
                StateHasChanged();
                // Polling starts once creation replies arrive, even if every request failed; when
                // there is no reply at all, no polling starts.
                StartPooling();
            }
            else
            {
                _productUpdateVMs.ForEach(productUpdateVM =>
                {
                    if (productUpdateVM.IsSelected)
                        productUpdateVM.StateDetails = _localize["Cannot send the update request to the server..."].Value;
                });
            }
        }
        /// <summary>
        /// Starts pooling for update state
        /// </summary>
        private void StartPooling()
        {
            // Only one timer is created per component, so submitting again reuses the polling
            // already running.
            if (_poolingTimer == null)
            {
                _poolingTimer = new Timer(UPDATE_POOLING_INTERVALL_MS);
                // The handler runs on a timer thread every 5000 ms without waiting for the
                // previous call, so slow requests can overlap and later replies may overwrite
                // newer ones.
                _poolingTimer.Elapsed += async (sender, e) => await GetUpdateStateDetails();
                _poolingTimer.AutoReset = true;
                _poolingTimer.Enabled = true;
            }
        }
        /// <summary>
        /// Gets update state details for all product update VM's
        /// </summary>
        public async Task GetUpdateStateDetails()
        {
            //make a http request to get updates
            UpdateDTO[] updateDTOs = await _updateService.GetAllItemsAsync();
            //transform to list
            List<UpdateDTO> currentUpdates = updateDTOs.ToList();
            //for each product
            _productUpdateVMs.Where(productUpdateVM => productUpdateVM.IsSelected).ToList().ForEach(productUpdateVM =>
            {
                //get product's associated update
                if (productUpdateVM.UpdateId.HasValue)
                {
                    // The full list of updates is fetched on every tick and searched for each row,
                    // so the cost grows with both the update count and the row count.
                    var correspondingUpdate = currentUpdates.FirstOrDefault(upd => upd.Id == productUpdateVM.UpdateId.Value);
                    //based on corresponding update's status, display a message
                    //note : details are shown when the status is in progress, ended or error, otherwise the status description
                    if (correspondingUpdate != null)
                    {
                        // For these statuses the server's detail text is shown; for any other
                        // status only its description is shown.
                        if(correspondingUpdate.Status==EUpdateStatus.InProgress || correspondingUpdate.Status == EUpdateStatus.Done || correspondingUpdate.Status == EUpdateStatus.InError)
                        {
                            productUpdateVM.StateDetails = correspondingUpdate.StatusDetails;
                        }
                        else
                        {
                            productUpdateVM.StateDetails = correspondingUpdate.Status.GetDescription();
                        }
                    }
                    else
                    {
                        // An identifier that the server no longer lists clears the text instead of
                        // keeping the last known state.
                        productUpdateVM.StateDetails = "";
                    }
                }
            });
            StateHasChanged();
        }
        /// <summary>
        /// Dispose the component
        /// </summary>
        public virtual void Dispose()
        {
            // Stopping the timer ends polling; without it the callbacks would keep calling
            // StateHasChanged on a component that has been disposed.
            if (_poolingTimer != null)
            {
                _poolingTimer.Stop();
                _poolingTimer.Dispose();
            }
            base.Dispose();
        }
    }

}
