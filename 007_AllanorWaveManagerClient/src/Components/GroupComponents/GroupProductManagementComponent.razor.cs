/*
 * Lets a modal dialog move products between a group's assigned list and the pool of unassociated
 * products, then save the assigned set. On initialization both lists are loaded from the product
 * service and the first row of each is preselected. Assigning or unassigning only moves the
 * selected item between the two in-memory lists and advances the selection. Nothing reaches the
 * server until SaveGroupProducts sends every assigned ID to the group service, which closes the
 * modal on success.
 */
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Groups;
using Blazored.Modal;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.GroupComponents;

public partial class GroupProductManagementComponent
{
    #region Private member variables

    /// <summary>
    /// Both lists stay null until RefreshGroupedProductsAsync finishes; the save and move methods
    /// dereference them with ! and so assume loading has completed.
    /// </summary>
    List<GroupedProductVM>? _assignedGroupedProductVMs;
    List<GroupedProductVM>? _unassignedGroupedProductVMs;

    /// <summary>
    /// Hold the UniqueID of the highlighted row in each list; null means nothing is selected, as
    /// happens when a list is empty.
    /// </summary>
    private string? _selectedAssignedGroupProductId;
    private string? _selectedUnassignedGroupProductId;

    #endregion

    #region Component parameters

    [CascadingParameter] BlazoredModalInstance? _blazoredModalInstance { get; set; }

    [Parameter] public GroupVM? GroupVM { get; set; }

    #endregion

    #region Services

    [Inject] private IStringLocalizer<GroupProductManagementComponent> _localize { get; set; } = default!;
    [Inject] private IToastService _toastService { get; set; } = default!;
    [Inject] private ProductService _productService { get; set; } = default!;
    [Inject] private GroupService _groupService { get; set; } = default!;

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    #endregion

    protected override async Task OnInitializedAsync()
    {
        // Load assigned and unassigned products
        await RefreshGroupedProductsAsync();
    }

    private async Task RefreshGroupedProductsAsync()
    {
        // Load all assigned products
        var assignedGroupProducts = await _productService.GetFilteredItemsAsync(p => p.GroupId != null && p.GroupId == GroupVM!.Id);
        // Sorted by IPAddress in descending order; items later added by the move methods are
        // appended at the end and are not re-sorted.
        _assignedGroupedProductVMs = assignedGroupProducts.Select(s => new GroupedProductVM(s)).OrderByDescending(o => o.IPAddress).ToList();

        // Load all unassigned products
        var unassignedGroupProducts = await _productService.GetUnassociatedProductsAsync();
        _unassignedGroupedProductVMs = unassignedGroupProducts.Select(s => new GroupedProductVM(s)).OrderByDescending(o => o.IPAddress).ToList();

        // FirstOrDefault yields null on an empty list, so the selection becomes null rather than
        // throwing.
        _selectedAssignedGroupProductId = _assignedGroupedProductVMs.FirstOrDefault()?.UniqueID;
        _selectedUnassignedGroupProductId = _unassignedGroupedProductVMs.FirstOrDefault()?.UniqueID;
    }

    private async void SaveGroupProducts()
    {
        // The request carries every ID currently in the assigned list, not only the items moved in
        // this dialog.
        var result = await _groupService.UpdateGroupProductsAPI(
            new GroupProductsDTO()
            {
                GroupId = GroupVM!.Id,
                ProductIds = _assignedGroupedProductVMs!.Select(p => p.UniqueID).ToArray()
            });
        // A null result is reported as no server response; a non-null result with IsUpdated false
        // shows its ErrorMessage.
        if (result != null)
        {
            if (result.IsUpdated)
            {
                _toastService.ShowSuccess(_localize["The group products association is updated."]);
                // The modal closes only on success, so after an error the edited lists remain open
                // for another attempt.
                await _blazoredModalInstance!.CloseAsync();
            }
            else
            {
                _toastService.ShowError(_localize["An error has occured, error " + result.ErrorMessage]);
            }
        }
        else
        {
            _toastService.ShowError(_localize["No response from server"]);
        }
    }

    /// <summary>
    /// Selection handlers only record the ID; the move methods act on it later.
    /// </summary>
    private async void OnAssignedGroupedProductSelected(string productId)
    {
        _selectedAssignedGroupProductId = productId;
    }

    private async void OnUnassignedGroupedProductSelected(string productId)
    {
        _selectedUnassignedGroupProductId = productId;
    }

    private async void AssignSelectedProductToGroup()
    {
        if (_selectedUnassignedGroupProductId == null)
            return;

        var index = _unassignedGroupedProductVMs!.FindIndex(gp => gp.UniqueID == _selectedUnassignedGroupProductId);

        if (index == -1)
            return;

        GroupedProductVM selectedGroupedProduct = _unassignedGroupedProductVMs.ElementAt(index);

        // The next selection is chosen before RemoveAt. With three items and index 1 selected, the
        // item at index 2 becomes selected and then shifts into index 1. When the last item moves,
        // the selection is cleared.
        if (index == _unassignedGroupedProductVMs.Count() - 1)
            _selectedUnassignedGroupProductId = null;
        else
            _selectedUnassignedGroupProductId = _unassignedGroupedProductVMs.ElementAtOrDefault(index + 1)?.UniqueID;

        _unassignedGroupedProductVMs.RemoveAt(index);
        _assignedGroupedProductVMs!.Add(selectedGroupedProduct);
    }

    private async void UnassignSelectedProductFromGroup()
    {
        // A null selection matches no row with a non-null UniqueID, so FindIndex returns -1 and
        // nothing moves.
        var index = _assignedGroupedProductVMs!.FindIndex(gp => gp.UniqueID == _selectedAssignedGroupProductId);

        if (index == -1)
            return;

        GroupedProductVM selectedGroupedProduct = _assignedGroupedProductVMs.ElementAt(index);

        if (index == _assignedGroupedProductVMs.Count() - 1)
            _selectedAssignedGroupProductId = null;
        else
            _selectedAssignedGroupProductId = _assignedGroupedProductVMs.ElementAtOrDefault(index + 1)?.UniqueID;

        _assignedGroupedProductVMs.RemoveAt(index);
        // The unassigned item is appended at the end of the unassigned list and is not re-sorted.
        _unassignedGroupedProductVMs!.Add(selectedGroupedProduct);
    }
}
