/*
 * Lets the user move a set of products to a new channel. On initialization it binds a form edit
 * context to a fresh channel view model and fills the old channel from the products' channel
 * lists. Sending posts both channels with the selected product IDs and passes the result to the
 * shared response handler.
 */
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public partial class ChannelUpdateComponent : BaseUpdateComponent
    {
        #region Services
        
        [Inject]
        private FunctionService _functionService { get; set; }

        [Inject]
        private ChannelUpdateService _channelUpdateService { get; set; }
        #endregion

        #region private Fields
        private ChannelUpdateVM _channelUpdateVM;
        #endregion

        #region Lifecycle methods

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();

            _channelUpdateVM = new ChannelUpdateVM();

            // The edit context tracks the same view model instance the request later reads, so
            // form input reaches it.
            _editContext = new EditContext(_channelUpdateVM);

            // Products are checked in order: the first with a non-empty channel list supplies the
            // old channel, and 0 remains when none has one.
            foreach (ProductUpdateVM productUpdateVM in _productUpdateVMs)
            {
                List<int>? channels = await _functionService.GetProductChannelsAsync(productUpdateVM.ProductId);

                if (channels is not null && channels.Any())
                {
                    _channelUpdateVM.OldChannel = channels.First();
                    break;
                }

                _channelUpdateVM.OldChannel = 0;
            }
        }

        #endregion

        #region HandleRequests Methods

        public override async Task SendUpdateRequests()
        {

            var result = await _channelUpdateService.CreateChannelUpdatesAPI(new UpdateChannelRequestDTO()
            {
                NewChannel = _channelUpdateVM.NewChannel,
                OldChannel = _channelUpdateVM.OldChannel,
                ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
            });

            HandleCreationResponses(result);
        }

        #endregion
    }
}
