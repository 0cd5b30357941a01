/*
 * Shows a dropdown that chooses which products the app works on: all products, products with no
 * group, or one group picked from a flattened group tree. RefreshDataAsync runs at initialization
 * and whenever a GroupProductAssociationUpdatedWebAssemblySignal is handled. It rebuilds the list
 * depth-first from the root groups, links each view model to its parent and children, and counts
 * products per group including descendant groups. The current selection is restored from local
 * storage. Picking an entry writes the selection back and publishes two signals, one to close any
 * open product detail and one to announce the changed group. A spinner is shown until the first
 * refresh finishes.
 */
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.GroupComponents;

public class GroupSelectionComponent : WMComponentBase, IListener<GroupProductAssociationUpdatedWebAssemblySignal>
{
	/// <summary>
	/// Kept in depth-first order, each group followed by its descendants, so rendering it in order
	/// with indentation draws the tree. It is replaced as a whole at the end of each refresh.
	/// </summary>
	private List<GroupVM> _currentSortedGroupVMs = new();
	/// <summary>
	/// Stays false until the first refresh completes, which keeps the render on the spinner.
	/// </summary>
	private bool _isInitiated;
	/// <summary>
	/// Label shown on the dropdown toggle. It becomes null when the stored group id no longer
	/// matches any group.
	/// </summary>
	private string? _currentGroupName;
	private int _unassociatedProductsNumber;
	private int _totalProductsNumber;

	[Inject]
	private IStringLocalizer<GroupSelectionComponent> _localize { get; set; } = null!;

	[Inject]
	private GroupService _groupService { get; set; } = null!;

	[Inject]
	private ProductService _productService { get; set; } = null!;

	[Inject]
	private LocalStoreService _localStoreService { get; set; } = null!;

	[Inject]
	private SignalManager _signalManager { get; set; } = null!;

	[Inject]
	private IJSRuntime JSRuntime { get; set; } = null!;

	protected override async Task OnInitializedAsync()
	{
		await RefreshDataAsync();

		_isInitiated = true;
	}

	/// <summary>
	/// Pre-order walk: the group is appended, then each child is visited recursively. With root A
	/// having children B and C, and B having child D, the list becomes A, B, D, C. The Id check
	/// skips a group already listed, which prevents duplicates and stops the recursion if a group
	/// is reached twice.
	/// </summary>
	private async Task AddToList(List<GroupVM> list, GroupDTO dto)
	{
		if (!list.Any(vm => vm.Id == dto.Id))
		{
			list.Add(new GroupVM(dto));

			List<GroupDTO> children = await _groupService.GetChildrenOfAsync(dto);

			foreach (GroupDTO childDto in children)
			{
				await AddToList(list, childDto);
			}
		}
	}

	/// <summary>
	/// Handle holds this around each signal-triggered refresh, so two such refreshes never run at
	/// once.
	/// </summary>
	private readonly SemaphoreSlim _refreshLock = new(1, 1);

	private async Task RefreshDataAsync()
	{
		// The new list is built separately and only assigned at the end, so a render during the
		// awaits below still sees the previous complete list.
		List<GroupVM> newSortedGroupVMs = new();

		List<GroupDTO> rootGroups = (await _groupService.GetFilteredItemsAsync(grp => !grp.ParentId.HasValue)).ToList();

		foreach (GroupDTO rootGroup in rootGroups)
		{
			await AddToList(newSortedGroupVMs, rootGroup);
		}

		// This second pass runs only after every view model exists, so parent and child links can
		// be resolved within the same list.
		foreach (GroupVM groupVM in newSortedGroupVMs)
		{
			if (groupVM.ParentId is not null)
			{
				groupVM.Parent = newSortedGroupVMs.SingleOrDefault(grp => grp.Id == groupVM.ParentId);
			}

			groupVM.Childs = newSortedGroupVMs.Where(grp => grp.ParentId == groupVM.Id).ToList() ?? new List<GroupVM>();

			// The count covers the group itself and all its descendants. For group 1 with
			// subgroups 4 and 9, it counts products whose GroupId is 1, 4 or 9. Products with no
			// GroupId are never counted here.
			List<int> groupIds = new() { groupVM.Id };

			List<GroupDTO> subGroups = await _groupService.GetRecursiveChildrenOfAsync(groupVM.Id);

			groupIds.AddRange(subGroups.Select(group => group.Id));

			ProductDTO[] products = await _productService.GetFilteredItemsAsync(p => p.GroupId.HasValue && groupIds.Contains(p.GroupId.Value));

			groupVM.ProductCount = products.Count();
		}

		_currentSortedGroupVMs = newSortedGroupVMs;

		// A stored group id selects that group's name. With no stored id, the show-unassociated
		// flag chooses between the "Unassigned" and "All" labels.
		int? currentGroupId = await _localStoreService.GetCurrentGroupIdAsync();
		bool showUnassociatedProductActivity = await _localStoreService.IsShowUnassociatedProductActivatedAsync();

		if (currentGroupId.HasValue)
		{
			GroupVM? currentGroup = _currentSortedGroupVMs.SingleOrDefault(grp => grp.Id == currentGroupId.Value);

			if (currentGroup is not null)
			{
				_currentGroupName = currentGroup.Name;
			}
			else
			{
				_currentGroupName = null;
			}
		}
		else
		{
			_currentGroupName = showUnassociatedProductActivity ? _localize["Unassigned"] : _localize["All"];
		}

		// These totals feed the "All" and "Unassigned" entries of the menu.
		_unassociatedProductsNumber = await _productService.GetUnassociatedProductsNumberAsync();

		_totalProductsNumber = await _productService.GetAllProductsNumberAsync();
	}

	private async void HandleUnassociatedProductsSelection()
	{
		_signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());

		// The label is set before the first await, so the re-render Blazor performs when the click
		// handler yields already shows it.
		_currentGroupName = _localize["Unassigned"];

		// A null group id together with the flag set to true is how "Unassigned" is stored.
		// HandleAllSelection stores a null id with the flag set to false.
		await _localStoreService.SetCurrentGroupIdAsync(null);
		await _localStoreService.SetShowUnassociatedProductActivityAsync(true);

		_signalManager.PublishWebAssemblySignal(new CurrentGroupChangedWebAssemblySignal
		{
			NewGroup = null,
			ShowUnassociated = true
		});
	}

	private async void HandleAllSelection()
	{
		_signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());

		_currentGroupName = _localize["All"];

		await _localStoreService.SetCurrentGroupIdAsync(null);
		await _localStoreService.SetShowUnassociatedProductActivityAsync(false);

		_signalManager.PublishWebAssemblySignal(new CurrentGroupChangedWebAssemblySignal
		{
			NewGroup = null,
			ShowUnassociated = false
		});
	}

	private async void HandleGroupSelection(GroupVM vm)
	{
		_signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());

		_currentGroupName = vm.Name;

		// A concrete group id always clears the unassigned flag, so the restore logic in
		// RefreshDataAsync picks the group name.
		await _localStoreService.SetCurrentGroupIdAsync(vm.Id);
		await _localStoreService.SetShowUnassociatedProductActivityAsync(false);

		_signalManager.PublishWebAssemblySignal(new CurrentGroupChangedWebAssemblySignal
		{
			NewGroup = vm,
			ShowUnassociated = false
		});
	}

	/// <summary>
	/// The signal does not arrive through a Blazor UI event, so StateHasChanged is called
	/// explicitly once the refresh has finished and the lock is released.
	/// </summary>
	public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
	{
		await _refreshLock.WaitAsync();

		try
		{
			await RefreshDataAsync();
		}
		finally
		{
			_refreshLock.Release();
		}

		StateHasChanged();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (!_isInitiated)
		{
			// This branch uses its own sequence number, so the spinner is never confused with the
			// menu elements.
			builder.OpenComponent<SpinnerComponent>(44);
			builder.CloseComponent();
			return;
		}

		const string groupIcon = "/icons/Net_groupPrd_small.png";

		// Dropdown toggle showing the current group
		builder.OpenElement(0, "a");
		builder.AddAttribute(1, "class", "nav-link btn border-0 fw-bold dropdown-toggle");
		builder.AddAttribute(2, "data-bs-toggle", "dropdown");
		builder.AddAttribute(3, "aria-expanded", "false");
		builder.AddAttribute(4, "style", "color:black;");
		builder.AddMarkupContent(5, $"<img class=\"me-2\" src=\"{groupIcon}\"> ");
		builder.AddContent(6, _currentGroupName);
		builder.CloseElement();

		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "dropdown-menu dropdown-menu-lg dropdown-menu-right dropdown-menu-full-right");

		// All products
		builder.OpenElement(9, "button");
		builder.AddAttribute(10, "type", "button");
		builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAllSelection));
		builder.AddAttribute(12, "class", "dropdown-item");
		builder.AddAttribute(13, "src", "/icons/Net_group_small.png");
		builder.AddContent(14, (string)_localize["All"]);
		builder.AddContent(15, " (");
		builder.AddContent(16, _totalProductsNumber);
		builder.AddContent(17, ")");
		builder.CloseElement();
		builder.AddMarkupContent(18, "\r\n\t\t<div class=\"dropdown-divider\"></div>\r\n\t\t");

		// Unassigned products
		builder.OpenElement(19, "button");
		builder.AddAttribute(20, "type", "button");
		builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUnassociatedProductsSelection));
		builder.AddAttribute(22, "class", "dropdown-item");
		builder.OpenElement(23, "div");
		builder.AddAttribute(24, "class", "d-flex align-items-center flex-row");
		builder.AddMarkupContent(25, $"<img class=\"me-2\" src=\"{groupIcon}\">");
		builder.AddContent(26, (string)_localize["Unassigned"]);
		builder.AddContent(27, " (");
		builder.AddContent(28, _unassociatedProductsNumber);
		builder.AddMarkupContent(29, ")\r\n\t\t\t");
		builder.CloseElement();
		builder.CloseElement();

		// One entry per group, indented by level
		foreach (GroupVM groupVM in _currentSortedGroupVMs)
		{
			builder.OpenElement(30, "button");
			builder.AddAttribute(31, "type", "button");
			builder.AddAttribute(32, "class", "dropdown-item");
			builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleGroupSelection(groupVM)));
			builder.OpenElement(34, "div");
			builder.AddAttribute(35, "class", "d-flex align-items-center flex-row");
			builder.OpenElement(36, "img");
			// The icon is offset 20px per level: a level-3 group is shifted 60px.
			builder.AddAttribute(37, "style", $"margin-left: {20 * groupVM.Level}px;");
			builder.AddAttribute(38, "class", "me-2");
			builder.AddAttribute(39, "src", groupIcon);
			builder.CloseElement();
			builder.AddContent(40, groupVM.Name);
			builder.AddContent(41, " (");
			builder.AddContent(42, groupVM.ProductCount);
			builder.AddMarkupContent(43, ")\r\n\t\t\t\t");
			builder.CloseElement();
			builder.CloseElement();
		}

		// Closes the dropdown-menu div that holds all the entries.
		builder.CloseElement();
	}
}
