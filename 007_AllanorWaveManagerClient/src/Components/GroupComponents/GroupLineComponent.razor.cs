/*
 * Renders one table row for a group in a tree-shaped group table: a name cell indented by the
 * group's level with an expand/collapse icon, five data cells, and a cell of action buttons.
 * Clicking any data cell flips GroupVM.IsExpanded and then notifies the parent through
 * OnGroupToggled. Three buttons open Blazored modals that all receive this same GroupVM instance
 * under the key "GroupVM". The delete button asks for confirmation first, then calls the group
 * service and reports the outcome with a toast.
 */
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.GroupComponents;

public class GroupLineComponent : ComponentBase
{
	/// <summary>
	/// Set by the parent row list. There is no default, and both the render and every handler
	/// dereference it.
	/// </summary>
	[Parameter]
	public GroupVM GroupVM { get; set; } = null!;

	[Inject]
	private IStringLocalizer<GroupLineComponent> _localize { get; set; } = null!;

	[Inject]
	private Blazored.Modal.Services.IModalService _modalService { get; set; } = null!;

	[Inject]
	private Blazored.Toast.Services.IToastService _toastService { get; set; } = null!;

	[Inject]
	private GroupService _groupService { get; set; } = null!;

	[Inject]
	private IJSRuntime JSRuntime { get; set; } = null!;

	/// <summary>
	/// Raised only after IsExpanded has been flipped, so the parent reads the new value.
	/// </summary>
	[Parameter]
	public EventCallback OnGroupToggled { get; set; }

	private void OnToggleClicked()
	{
		// A group without children has nothing to show or hide, so the click neither changes state
		// nor notifies the parent.
		if (!GroupVM.HasChildren)	return;

		GroupVM.IsExpanded = !GroupVM.IsExpanded;

		OnGroupToggled.InvokeAsync();
	}

	private async void UpdateGroupAssignmentsAsync()
	{
		// The group name is part of the lookup key, so unless a resource matches that exact text,
		// the localizer returns the key itself as the title.
		string titleMessage = _localize[$"Manage assignments for the group {GroupVM.Name}"];
		Blazored.Modal.ModalParameters parameters = new();
		parameters.Add("GroupVM", GroupVM);

		// Awaiting Result suspends this handler until the modal closes.
		Blazored.Modal.Services.ModalResult result = await _modalService.Show<GroupAssignmentUpdateComponent>(titleMessage, parameters).Result;
	}

	private async void UpdateGroupInformationAsync()
	{
		string titleMessage = _localize[$"Update information for the group {GroupVM.Name}"];
		Blazored.Modal.ModalParameters parameters = new()
		{
		    { "GroupVM", GroupVM }
		};

		Blazored.Modal.Services.ModalResult result = await _modalService.Show<GroupUpdateComponent>(titleMessage, parameters).Result;
	}

	private async void ManageGroupDeploymentsAsync()
	{
		string titleMessage = _localize[$"Manage deployments for the group {GroupVM.Name}"];
		Blazored.Modal.ModalParameters parameters = new();
		parameters.Add("GroupVM", GroupVM);

		Blazored.Modal.Services.ModalResult result = await _modalService.Show<GroupDeploymentManagementComponent>(titleMessage, parameters).Result;
	}

	private async void DeleteGroupAsync()
	{
		Blazored.Modal.ModalParameters parameters = new();
		parameters.Add("Text", $"{_localize["Do you really want to delete this group ?"]}");

		// Opens the shared confirmation dialog, passing the question through the "Text" parameter.
		Blazored.Modal.Services.ModalResult result = await _modalService.Show<ConfirmationComponent>(_localize["Delete group"], parameters).Result;

		if (result is not null)
		{
			if (!result.Cancelled)
			{
				// Deletion runs only when the dialog was not cancelled and its data reads exactly
				// "OKResult". Any other outcome ends here with no message.
				if (result.Data?.ToString() == "OKResult")
				{
					// A null response is treated as the server not replying. A non-null response
					// carries either success or an error message.
					DeleteOperationResponseDTO? response = await _groupService.DeleteItemAPI(GroupVM.Id);
					if (response is not null)
					{
						if (response.IsDeleted)
						{
							_toastService.ShowSuccess($"{_localize["The group has been successfully deleted"]}");
						}
						else
						{
							// The server's error text becomes part of the localization key, so it
							// usually appears unchanged inside the key text.
							_toastService.ShowError($"{_localize[$"An error has occured, error {response.ErrorMessage}"]}");
						}
					}
					else
					{
						_toastService.ShowError($"{_localize["No response from server"]}");
					}
				}
			}
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// One callback is shared by all five data cells so that clicking anywhere on the data part
		// of the row toggles it. The action cell has no handler, so clicking a button does not
		// toggle the row.
		EventCallback<MouseEventArgs> toggleCallback = EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleClicked);
		const string buttonClass = "btn btn-light btn-sm me-2";
		// In Bootstrap, d-none with d-xl-table-cell hides these cells below the extra-large
		// breakpoint, leaving name, counts and actions on narrow screens.
		const string wideCellClass = "d-none d-xl-table-cell align-self-center clickable";

		// Sequence numbers are fixed literals so Blazor's diff can match each element across
		// renders. The optional icon span keeps its own numbers 5–8 whether or not it is emitted.
		builder.OpenElement(0, "tr");

		// Name cell, indented by level, with the expand/collapse icon
		builder.OpenElement(1, "td");
		builder.AddAttribute(2, "onclick", toggleCallback);
		builder.AddAttribute(3, "class", "clickable");
		// Indentation is 25px per level plus a 15px base: level 0 gives 15px, level 2 gives 65px.
		builder.AddAttribute(4, "style", $"padding-left:{GroupVM.Level * 25 + 15}px");
		if (GroupVM.HasChildren)
		{
			// The icon points down when expanded and right when collapsed.
			string angleIcon = GroupVM.IsExpanded ? "fa-angle-down" : "fa-angle-right";
			builder.OpenElement(5, "span");
			builder.AddAttribute(6, "class", "toggle-icon mr-2");
			builder.OpenElement(7, "i");
			builder.AddAttribute(8, "class", $"fas {angleIcon} me-1");
			builder.CloseElement();
			builder.CloseElement();
		}
		builder.AddContent(9, GroupVM.Name);
		builder.CloseElement();
		builder.AddMarkupContent(10, "\r\n\r\n    \r\n    ");

		// Description cell
		builder.OpenElement(11, "td");
		builder.AddAttribute(12, "onclick", toggleCallback);
		builder.AddAttribute(13, "class", wideCellClass);
		builder.AddContent(14, GroupVM.Description);
		builder.CloseElement();
		builder.AddMarkupContent(15, "\r\n\r\n    \r\n    ");

		// Product count cell
		builder.OpenElement(16, "td");
		builder.AddAttribute(17, "onclick", toggleCallback);
		builder.AddAttribute(18, "class", "clickable");
		builder.AddContent(19, GroupVM.ProductCount);
		builder.CloseElement();
		builder.AddMarkupContent(20, "\r\n\r\n    \r\n    ");

		// Pending product count cell
		builder.OpenElement(21, "td");
		builder.AddAttribute(22, "onclick", toggleCallback);
		builder.AddAttribute(23, "class", "clickable");
		builder.AddContent(24, GroupVM.PendingProductCount);
		builder.CloseElement();
		builder.AddMarkupContent(25, "\r\n\r\n    ");

		// Firmware cell
		builder.OpenElement(26, "td");
		builder.AddAttribute(27, "onclick", toggleCallback);
		builder.AddAttribute(28, "class", wideCellClass);
		builder.AddContent(29, GroupVM.FirmwareName);
		builder.CloseElement();
		builder.AddMarkupContent(30, "\r\n\r\n    ");

		// Reference configuration template cell
		builder.OpenElement(31, "td");
		builder.AddAttribute(32, "onclick", toggleCallback);
		builder.AddAttribute(33, "class", wideCellClass);
		builder.AddContent(34, GroupVM.ReferenceConfigurationTemplateName);
		builder.CloseElement();
		builder.AddMarkupContent(35, "\r\n\r\n    \r\n    ");

		// Action buttons
		builder.OpenElement(36, "td");
		builder.OpenElement(37, "div");
		builder.AddAttribute(38, "class", "d-flex align-items-center");

		builder.OpenElement(39, "button");
		builder.AddAttribute(40, "class", buttonClass);
		builder.AddAttribute(41, "type", "button");
		builder.AddAttribute(42, "title", (string)_localize["Update group information"]);
		builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateGroupInformationAsync));
		builder.AddMarkupContent(44, "<i class=\"fas fa-edit\"></i>");
		builder.CloseElement();
		builder.AddMarkupContent(45, "\r\n\r\n            \r\n            ");

		builder.OpenElement(46, "button");
		builder.AddAttribute(47, "class", buttonClass);
		builder.AddAttribute(48, "type", "button");
		builder.AddAttribute(49, "title", (string)_localize["Manage group assignments"]);
		builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateGroupAssignmentsAsync));
		builder.AddMarkupContent(51, "<i class=\"fas fa-boxes\"></i>");
		builder.CloseElement();
		builder.AddMarkupContent(52, "\r\n\r\n            \r\n            ");

		// Deployments need products plus at least one target. ProductCount 0 disables the button.
		// With 3 products, no firmware and template id 7, the button is enabled. With neither
		// firmware nor template set, it is disabled.
		bool deploymentDisabled = GroupVM.ProductCount == 0
			|| (!GroupVM.FirmwareId.HasValue && !GroupVM.ReferenceConfigurationTemplateId.HasValue);

		builder.OpenElement(53, "button");
		builder.AddAttribute(54, "class", buttonClass);
		builder.AddAttribute(55, "type", "button");
		builder.AddAttribute(56, "title", (string)_localize["Manage group deployments"]);
		// Blazor emits a boolean attribute only when it is true, so false leaves the button
		// clickable.
		builder.AddAttribute(57, "disabled", deploymentDisabled);
		builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageGroupDeploymentsAsync));
		builder.AddMarkupContent(59, "<i class=\"fas fa-rocket\"></i>");
		builder.CloseElement();
		builder.AddMarkupContent(60, "\r\n\r\n            \r\n            ");

		builder.OpenElement(61, "button");
		builder.AddAttribute(62, "class", buttonClass);
		builder.AddAttribute(63, "type", "button");
		builder.AddAttribute(64, "title", (string)_localize["Delete"]);
		builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteGroupAsync));
		builder.AddMarkupContent(66, "<i class=\"fas fa-trash\"></i>");
		builder.CloseElement();

		// These close the flex div, the action cell and the row, in that order.
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}
}
