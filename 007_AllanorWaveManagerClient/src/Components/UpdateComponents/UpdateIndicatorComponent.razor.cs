/*
 * Shows a navigation link to the update page, with a "New" badge when the set of updates or their
 * statuses has changed since it was last recorded. Two values are kept in LocalStoreService: a
 * visibility flag and a string that combines every update's id and status.
 * RefreshUpdateStateIndicator compares that string with the current one at startup and on update
 * signals received away from the update page. Opening that page clears the flag.
 */
namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
	using Allanor.WaveManager.Shared.DTO.Updates;
	using Allanor.WaveManager.Client.Components;
	using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
	using Allanor.WaveManager.Client.Services.Tools;
	using Microsoft.AspNetCore.Components;
	using Microsoft.AspNetCore.Components.Rendering;
	using Microsoft.AspNetCore.SignalR.Client;
	using Microsoft.JSInterop;
	using Allanor.WaveManager.Shared.SignalR;
	using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
	using System.Linq;
	using System.Net.NetworkInformation;
	using System.Threading.Tasks;

	public class UpdateIndicatorComponent : WMComponentBase, IListener<UpdateUpdatedWebAssemblySignal>, 
		IListener<UpdatePageOpenedWebAssemblySignal>
	{
		#region Fields
		private bool _showNewUpdateStateIndicator;

		[Inject] private UpdateService _updateService { get; set; }
		[Inject] private LocalStoreService _localStoreService { get; set; }

		[Inject] private NavigationManager _navigationManager { get; set; }
		[Inject] private IJSRuntime JSRuntime { get; set; }
		#endregion

		#region Initialization
		protected override async Task OnInitializedAsync()
		{
			await RefreshUpdateStateIndicator();
			await base.OnInitializedAsync();
		}
		#endregion

		#region Actions
		private void OnUpdateIndicatorClicked()
		{
			_navigationManager.NavigateTo("/Update", false, false);
		}

		private async Task RefreshUpdateStateIndicator()
		{
			string? lastUpdateStateHash = await _localStoreService.GetUpdateStateHashAsync();
			UpdateDTO[] updates = await _updateService.GetAllItemsAsync();
			// Ordering by Id keeps the string independent of the order in which the service
			// returns updates; an update with Id 3 and status 1 plus one with Id 7 and status 0
			// gives "31_70".
			string currentUpdateStateHash = string.Join("_", updates
				.OrderBy(u => u.Id)
				.Select(u => $"{u.Id}{(int)u.Status}"));

			// The stored flag keeps the badge on until the update page is opened; a missing or
			// empty previous string, as on first use, never turns the badge on by itself.
			_showNewUpdateStateIndicator = await _localStoreService.IsUpdateIndicatorShownAsync() ||
				(!string.IsNullOrEmpty(lastUpdateStateHash) && lastUpdateStateHash != currentUpdateStateHash);

			await _localStoreService.SetUpdateIndicatorVisibilityAsync(_showNewUpdateStateIndicator);
			await _localStoreService.SetUpdateStateHashAsync(currentUpdateStateHash);
		}
		#endregion

		#region Signals
		public async void Handle(UpdatePageOpenedWebAssemblySignal obj)
		{
			_showNewUpdateStateIndicator = false;
			await _localStoreService.SetUpdateIndicatorVisibilityAsync(false);
			StateHasChanged();
		}

		public async void Handle(UpdateUpdatedWebAssemblySignal obj)
		{
			// No refresh runs while the update page is shown; the path compared is base-relative,
			// so a URI ending in /Update yields "Update".
			if (_navigationManager.ToBaseRelativePath(_navigationManager.Uri) != "Update")
			{
				await RefreshUpdateStateIndicator();
			}
			StateHasChanged();
		}
		#endregion

		#region Render
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "a");
			__builder.AddAttribute(1, "class", "nav-link btn border-0 fw-bold");
			__builder.AddAttribute(2, "href", "/Update");
			__builder.AddMarkupContent(3, "<i class=\"fa fa-clock\" style=\"color:black;\"></i>");
			if (_showNewUpdateStateIndicator)
			{
				__builder.AddMarkupContent(4, "<i>&nbsp;&nbsp;&nbsp;</i>\r\n        ");
				__builder.AddMarkupContent(5, "<span class=\"badge badge-warning navbar-badge\">New</span>");
			}
			__builder.CloseElement();
		}
		#endregion
	}
}
