/*
 * Editor-only Blazor page that searches for remote products in an IPv4 range, shows them in a
 * sortable, paged, selectable grid, and saves the selected products or all of them. A search
 * validates the form's view model, sends it to the product service and replaces the result list. A
 * save sends only the product ids, reports how many were created and how many failed, and drops
 * the created ones from the list. `_isLoading`, `_currentPage`, `_pageSize` and `_totalSize` are
 * the state the handlers share. The hand-written render tree reads them to swap the grid for a
 * spinner, disable buttons and drive the page links.
 */
#nullable disable
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components;
using Allanor.WaveManager.Client.Components.RemoteDiscoveryComponents;
using Allanor.WaveManager.Client.Components.RemoteDiscoveryComponents.ViewModel;
using Allanor.WaveManager.Client.Helpers;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Components.SharedComponents;
using PageEventArgs = Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs;
using Blazored.Toast.Services;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Shared.DTO.Multiple;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// Only users who satisfy the "IsEditor" authorization policy can reach the /RemoteDiscovery
    /// route.
    /// </summary>
    [Authorize(Policy = "IsEditor")]
    [Route("/RemoteDiscovery")]
    public class RemoteDiscoveryPage : WMComponentBase
    {
        /// <summary>
        /// Current search results. A search replaces the whole list, and a save removes the created
        /// items; the grid reads this list directly.
        /// </summary>
        private List<RemoteProductVM> _remoteProductVMs;
        /// <summary>
        /// Filled by the component reference capture in BuildRenderTree, so it is null until the
        /// grid has rendered once; onSelectAllClicked reads its IsAllSelected.
        /// </summary>
        private SortingGrid<RemoteProductVM> _sortingGrid;

        [Inject]
        IStringLocalizer<RemoteDiscoveryPage> _localize { get; set; }

        [Inject]
        ProductService _productService { get; set; }

        [Inject]
        private IToastService _toastService { get; set; }

        /// <summary>
        /// True while a search request is pending. It blocks a second search, disables the search
        /// and save-all buttons, and renders a spinner instead of the grid.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Bound to the search form and passed unchanged to GetRemoteProductsAPI as the search
        /// request.
        /// </summary>
        private RemoteDiscoveryVM _remoteDiscoveryVM = null;
        /// <summary>
        /// Wraps _remoteDiscoveryVM, and the form's validator attaches to it, so calling Validate
        /// on it checks the IP fields before a search.
        /// </summary>
        private EditContext _editContext;

        /// <summary>
        /// Page index given to the grid. It is reset to 0 whenever the list or the page size
        /// changes.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Total shown by the page links. It must be recomputed after every change to
        /// _remoteProductVMs.
        /// </summary>
        private int _totalSize;

        protected override void OnInitialized()
        {
			// When the page opens, it publishes a signal through the shared signal manager asking
			// any open product detail to close.
			_signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());

			_remoteDiscoveryVM = new RemoteDiscoveryVM(new RemoteDiscoveryRequestDTO(), _localize);
			_editContext = new EditContext(_remoteDiscoveryVM);

			_remoteProductVMs = new List<RemoteProductVM>();

            // Always 0 here because the list was just created empty.
            _totalSize = _remoteProductVMs.Count();

			StateHasChanged();

            base.OnInitialized();
        }

		/// <summary>
		/// Applies the grid's current IsAllSelected to every result, not only to the rows on the
		/// visible page. The boolean from the select-all event is not used.
		/// </summary>
		private void onSelectAllClicked()
		{
			_remoteProductVMs.ForEach(p => { p.IsSelected = _sortingGrid.IsAllSelected; });
			StateHasChanged();
		}

		/// <summary>
		/// Runs from both the form submit and the search button. Validation must pass and no search
		/// may be running; otherwise nothing happens.
		/// </summary>
		private async Task OnSearchRemoteProductsClicked()
        {
			if (_editContext.Validate() && !_isLoading)
			{
				_isLoading = true;
				// Renders before the await so that the spinner replaces the grid while the request
				// runs.
				StateHasChanged();

				var productsDTO = await _productService.GetRemoteProductsAPI(_remoteDiscoveryVM);
				// The new list replaces the old one, so selections from an earlier search are
				// lost.
				_remoteProductVMs = productsDTO.Select(p => new RemoteProductVM(p)).ToList();

				_isLoading = false;
                // Goes back to the first page because the old page index may lie beyond the new
                // result count.
                _currentPage = 0;
                _totalSize = _remoteProductVMs.Count();

				StateHasChanged();
			}
		}

        /// <summary>
        /// Collects selected products from every page, not only the visible one, and sends just
        /// their ids.
        /// </summary>
        private async void OnSaveSelectedRemoteProductsClicked()
        {
            List<RemoteProductVM> selectedRemoteProductVMs = _remoteProductVMs.Where(s => s.IsSelected).ToList();
            if (!selectedRemoteProductVMs.Any())
            {
				_toastService.ShowWarning(_localize["Please select at least one product to save"]);
				return;
            }
            
            MultipleItemRequestDTO multipleItemRequest = new MultipleItemRequestDTO()
            {
                ItemIds = selectedRemoteProductVMs.Select(vm => vm.Id).ToArray()
            };

            var responses = await _productService.SaveRemoteProductsAPI(multipleItemRequest);
            HandleSaveResponses(responses);
        }

        /// <summary>
        /// Sends the id of every product in the current result list, whichever page is shown.
        /// </summary>
        private async void OnSaveAllRemoteProductsClicked()
        {
            if(!_remoteProductVMs.Any())
            {
				_toastService.ShowWarning(_localize["No product to save"]);
				return;
			}

			MultipleItemRequestDTO multipleItemRequest = new MultipleItemRequestDTO()
			{
				ItemIds = _remoteProductVMs.Select(vm => vm.Id).ToArray()
			};

			var responses = await _productService.SaveRemoteProductsAPI(multipleItemRequest);
			HandleSaveResponses(responses);
		}

        /// <summary>
        /// Shared by both save buttons. A null response is reported as a failure to send, and the
        /// list stays as it was. Example: 5 responses with 3 IsCreated show "3 products saved" and
        /// "2 products non saved", remove those 3 products, and leave 2 in the list with _totalSize
        /// 2.
        /// </summary>
        private void HandleSaveResponses(Shared.DTO.Confirmations.CreateMultipleOperationResponseDTO responses)
        {
            if (responses != null)
            {
				// Deferred query, enumerated again by Any, Count and ToList. This gives the same
				// results each time because CreateOperationResponses is not changed here.
				var createOpsSucceeded = responses.CreateOperationResponses.Where(response => response.IsCreated);
				if (createOpsSucceeded.Any())
				{
					_toastService.ShowSuccess(string.Format(_localize["{0} products saved"], createOpsSucceeded.Count()));
				}
				var createOpsFailed = responses.CreateOperationResponses.Where(response => !response.IsCreated);
				if (createOpsFailed.Any())
				{
					_toastService.ShowError(string.Format(_localize["{0} products non saved"], createOpsFailed.Count()));
				}

				// Each created ItemId removes every view model with the same Id, so products that
				// failed stay listed and can be saved again.
				createOpsSucceeded.ToList().ForEach(response => {
					_remoteProductVMs.RemoveAll(p => p.Id == response.ItemId);
				});

				// The list has shrunk, so paging restarts at the first page and the total is
				// recomputed.
				_currentPage = 0;
                _totalSize = _remoteProductVMs.Count();

				StateHasChanged();
			}
            else
            {
				_toastService.ShowError(_localize["Cannot send the save request to the server..."].Value);
			}
		}

		#region Data Grid Sorting
		/// <summary>
		/// Given to the grid as GetSortedItemsFunc. The "IPAddress" column is sorted by
		/// SortingGridHelper.SortByIp and cast back to RemoteProductVM. Any other column is sorted
		/// by reading, through reflection, the public property whose name equals columnName, so
		/// column names must match RemoteProductVM property names exactly.
		/// </summary>
		public IEnumerable<RemoteProductVM> GetSortedProducts(string columnName, bool isSortedAscending, IEnumerable<RemoteProductVM> productVMs)
		{
			if (columnName == "IPAddress")
				return SortingGridHelper.SortByIp(isSortedAscending, productVMs).Select(s=> (RemoteProductVM)s);

			if (isSortedAscending)
			{
				productVMs = productVMs.OrderBy(x => x.GetType().GetProperty(columnName).GetValue(x, null));
			}
			else
			{
				productVMs = productVMs.OrderByDescending(x => x.GetType().GetProperty(columnName).GetValue(x, null));
			}
			return productVMs;
		}
		#endregion	

		#region Pagination
		/// <summary>
		/// Rows per page, 50 by default. The grid and the page links both receive this value.
		/// </summary>
		private int _pageSize = 50;
		/// <summary>
		/// Called by the page links; stores the new page and re-renders so the grid receives it as
		/// CurrentPage.
		/// </summary>
		void OnPageChanged(PageEventArgs.PageNumberChangeEventArgs args)
		{
			_currentPage = args.CurrentPage;
			StateHasChanged();
		}

		/// <summary>
		/// Resets to the first page because the old index may no longer exist. Example: 120 items
		/// at 50 per page give pages 0–2; at 100 per page only pages 0–1 remain.
		/// </summary>
		void OnPageSizeChanged(PageEventArgs.PageSizeChangeEventArgs args)
        {
            _currentPage = 0;
            _pageSize = args.PageSize;
			StateHasChanged();
		}
		#endregion

		#region Rendering
		/// <summary>
		/// Builds the page by hand: a full-screen column, a scrollable area, and a card holding the
		/// header, the search form, and then either the grid or the spinner.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "d-flex flex-column fullscreen");
			builder.AddAttribute(2, "style", "width:100%");
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "overflow-auto");
			builder.AddAttribute(5, "style", "flex:1 1 auto;");
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "card mx-2 mb-0");

			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "card-header d-flex flex-row align-items-center");
			builder.OpenElement(10, "h2");
			builder.AddAttribute(11, "class", "smallcaps");
			builder.AddContent(12, _localize["Remote discovery"].Value);
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenComponent<EditForm>(13);
			builder.AddComponentParameter(14, "EditContext", _editContext);
			// Uses OnSubmit rather than OnValidSubmit, so the handler runs validation itself
			// through _editContext.Validate.
			builder.AddComponentParameter(15, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, OnSearchRemoteProductsClicked));
			// Ignores the form's context argument and renders RenderSearchForm, which reads the
			// page's own fields.
			builder.AddComponentParameter(16, "ChildContent", (RenderFragment<EditContext>)(context => RenderSearchForm));
			builder.CloseComponent();

			// The grid is left out entirely while loading, so it is rebuilt with the new Items
			// once the search finishes.
			if (!_isLoading)
			{
				builder.OpenComponent<SortingGrid<RemoteProductVM>>(17);
				builder.AddComponentParameter(18, "Items", _remoteProductVMs);
				builder.AddComponentParameter(19, "CurrentPage", _currentPage);
				builder.AddComponentParameter(20, "IsPagingEnabled", true);
				builder.AddComponentParameter(21, "PageSize", _pageSize);
				builder.AddComponentParameter(22, "CssTableClass", "table-sm-sm table-sm-nowrap");
				builder.AddComponentParameter(23, "GetSortedItemsFunc", (Func<string, bool, IEnumerable<RemoteProductVM>, IEnumerable<RemoteProductVM>>)GetSortedProducts);
				builder.AddComponentParameter(25, "IsSelectionEnabled", true);
				builder.AddComponentParameter(0, "IsSelectAllEnabled", true);
				builder.AddComponentParameter(26, "OnSelectAllRequested", EventCallback.Factory.Create<bool>(this, onSelectAllClicked));
				// Each row is drawn by RemoteProductLineCompoenent from its own RemoteProductVM.
				builder.AddComponentParameter(27, "SortingGridRowRender", (RenderFragment<RemoteProductVM>)(product => lineBuilder =>
				{
					lineBuilder.OpenComponent<RemoteProductLineCompoenent>(0);
					lineBuilder.AddComponentParameter(1, "RemoteProductVM", product);
					lineBuilder.CloseComponent();
				}));
				// Keeps the grid instance so onSelectAllClicked can read its select-all state.
				builder.AddComponentReferenceCapture(28, grid => _sortingGrid = (SortingGrid<RemoteProductVM>)grid);
				builder.CloseComponent();
			}
			else
			{
				builder.OpenComponent<SpinnerComponent>(29);
				builder.CloseComponent();
			}

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Draws the form body: a validator, a tools dropdown with "Save selected products", start
		/// and end IPv4 inputs with validation messages, a search button, the page links and a
		/// "Save all products" button.
		/// </summary>
		private void RenderSearchForm(RenderTreeBuilder builder)
		{
			// Adds data-annotation validation to the EditContext the form cascades. Without it,
			// Validate in OnSearchRemoteProductsClicked would check no rules.
			builder.OpenComponent<DataAnnotationsValidator>(0);
			builder.CloseComponent();

			builder.OpenElement(1, "div");
			builder.AddAttribute(2, "class", "card-header");
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "d-flex flex-column");
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "d-flex flex-row align-items-center");

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "btn-group d-inline-block");
			builder.AddAttribute(9, "style", "margin-right:5px;");
			builder.OpenElement(10, "button");
			builder.AddAttribute(11, "type", "button");
			builder.AddAttribute(12, "class", "btn btn-default dropdown-toggle");
			builder.AddAttribute(13, "data-toggle", "dropdown");
			builder.AddAttribute(14, "aria-expanded", "false");
			builder.AddAttribute(15, "title", _localize["Multi-user actions"].Value);
			builder.AddMarkupContent(16, "<i class=\"fas fa-wrench\"></i>");
			builder.CloseElement();
			builder.OpenElement(17, "div");
			builder.AddAttribute(18, "class", "dropdown-menu");
			builder.AddAttribute(19, "x-placement", "bottom-start");
			builder.AddAttribute(20, "style", "height: auto; max-height: 60vh; overflow-x: hidden");
			builder.OpenElement(21, "button");
			builder.AddAttribute(22, "type", "button");
			// The dropdown item that saves only the checked products.
			builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveSelectedRemoteProductsClicked));
			builder.AddAttribute(24, "class", "dropdown-item px-4 d-flex flex-row align-items-center");
			builder.AddMarkupContent(25, "<div class=\"icon-container-w25 d-flex justify-content-center mr-1\"><i class=\"fa fa-save\"></i></div>\n");
			builder.AddContent(26, _localize["Save selected products"].Value);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(27, "div");
			builder.AddAttribute(28, "class", "form-row");

			builder.OpenElement(29, "div");
			builder.AddAttribute(30, "class", "form-group col-sm-5");
			builder.OpenElement(31, "label");
			builder.AddAttribute(32, "for", "beginningIPInput");
			builder.AddContent(33, _localize["Starting IP"].Value);
			builder.CloseElement();
			builder.OpenComponent<IPv4AddressInputComponent>(34);
			builder.AddComponentParameter(35, "CssId", "beginningIPInput");
			builder.AddComponentParameter(36, "CssClass", "input-ip");
			builder.AddComponentParameter(37, "Value", _remoteDiscoveryVM.BeginningIP);
			// ValueChanged writes the typed address back into the view model. ValueExpression
			// identifies the field so that validation messages attach to BeginningIP.
			builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => _remoteDiscoveryVM.BeginningIP = value)));
			builder.AddComponentParameter(39, "ValueExpression", (Expression<Func<string>>)(() => _remoteDiscoveryVM.BeginningIP));
			builder.CloseComponent();
			builder.OpenComponent<ValidationMessage<string>>(40);
			builder.AddComponentParameter(41, "For", (Expression<Func<string>>)(() => _remoteDiscoveryVM.BeginningIP));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(42, "div");
			builder.AddAttribute(43, "class", "form-group col-sm-5");
			builder.OpenElement(44, "label");
			builder.AddAttribute(45, "for", "endingIPInput");
			builder.AddContent(46, _localize["Ending IP"].Value);
			builder.CloseElement();
			builder.OpenComponent<IPv4AddressInputComponent>(47);
			builder.AddComponentParameter(48, "CssId", "endingIPInput");
			builder.AddComponentParameter(49, "CssClass", "input-ip");
			builder.AddComponentParameter(50, "Value", _remoteDiscoveryVM.EndingIP);
			// Same binding as the start address, targeting EndingIP.
			builder.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => _remoteDiscoveryVM.EndingIP = value)));
			builder.AddComponentParameter(52, "ValueExpression", (Expression<Func<string>>)(() => _remoteDiscoveryVM.EndingIP));
			builder.CloseComponent();
			builder.OpenComponent<ValidationMessage<string>>(53);
			builder.AddComponentParameter(54, "For", (Expression<Func<string>>)(() => _remoteDiscoveryVM.EndingIP));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(55, "span");
			builder.AddAttribute(56, "class", "input-group-append col-sm-2");
			builder.OpenElement(57, "button");
			builder.AddAttribute(58, "type", "button");
			builder.AddAttribute(59, "class", "btn btn-sm btn-default");
			// A plain button that calls the search handler directly, and it is disabled while a
			// search is running.
			builder.AddAttribute(60, "disabled", _isLoading);
			builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchRemoteProductsClicked));
			builder.AddMarkupContent(62, "<i class=\"fas fa-search\"></i>");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();

			builder.OpenElement(63, "div");
			builder.AddAttribute(64, "class", "ml-auto d-flex flex-row align-items-center");
			// The page links show _totalSize in pages of _pageSize. Their callbacks update the
			// paging fields that the grid also reads.
			builder.OpenComponent<PageLinkComponent>(65);
			builder.AddComponentParameter(66, "OnPageChangeCallback", EventCallback.Factory.Create<PageEventArgs.PageNumberChangeEventArgs>(this, OnPageChanged));
			builder.AddComponentParameter(67, "OnPageSizeChangeCallback", EventCallback.Factory.Create<PageEventArgs.PageSizeChangeEventArgs>(this, OnPageSizeChanged));
			builder.AddComponentParameter(68, "PageSize", _pageSize);
			builder.AddComponentParameter(69, "Total", _totalSize);
			builder.CloseComponent();
			builder.OpenElement(70, "button");
			builder.AddAttribute(71, "type", "button");
			builder.AddAttribute(72, "class", "btn btn-outline-secondary");
			// Disabled during a search, so the list being saved is never one that is about to be
			// replaced.
			builder.AddAttribute(73, "disabled", _isLoading);
			builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveAllRemoteProductsClicked));
			builder.AddContent(75, _localize["Save all products"].Value);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
		#endregion
	}
}
