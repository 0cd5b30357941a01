/*
 * Opens the creation dialog for either a group or a zone. One method fills modal parameters with
 * localized labels, an icon path and an IsGroup flag. It then shows GroupCreationComponent with
 * those parameters and waits until that dialog closes. Both branches add the same set of keys, so
 * the dialog always receives the same parameters. Only the texts, the icon and the flag differ
 * between a group and a zone.
 */
using Allanor.WaveManager.Client.Services;
using Blazored.Modal.Services;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.GroupComponents
{
    public partial class GroupCreationBarComponent : ComponentBase
    {
        [Inject] IStringLocalizer<GroupCreationBarComponent> _localize { get; set; }
        [Inject] IModalService _modalService { get; set; }

        /// <summary>
        /// True selects the group texts and icon, false the zone ones. Blazored.Modal hands each
        /// entry to the shown component under its key, so the keys must match parameter names on
        /// GroupCreationComponent.
        /// </summary>
        private async Task CreateGroupAsync(bool IsGroup)
        {
            // The title takes the localized string through its implicit conversion to string. The
            // parameters below use .Value explicitly because ModalParameters stores plain objects,
            // so without it they would hold the LocalizedString object instead of its text.
            var title = "";
            var parameters = new ModalParameters();
            if (IsGroup)
            {
                title = _localize["Add a new group"];
                parameters.Add("Subtitle", _localize["A group allows to classify and reference products in an infrastructure."].Value);
                parameters.Add("Name", _localize["Group name :"].Value);
                parameters.Add("Description", _localize["Group description : (optionnal)"].Value);
                parameters.Add("SubDescription", _localize["Once the group is created, you can add products using \"Manage\"."].Value);
                parameters.Add("IconPath", "/icons/Net_group_add.png");
                parameters.Add("ValidationMessage", _localize["A new group has been created."].Value);
                parameters.Add("IsGroup", true);
            }
            else
            {
                title = _localize["Add a new zone"];
                parameters.Add("Subtitle", _localize["A zone makes it possible to classify and reference groups and zones in an infrastructure."].Value);
                parameters.Add("Name", _localize["Zone name :"].Value);
                parameters.Add("Description", _localize["Zone description : (optionnal)"].Value);
                parameters.Add("SubDescription", _localize["Once the zone is created, you can add groups/zones to it by dragging and dropping other groups/zones."].Value);
                parameters.Add("IconPath", "/icons/Net_groupG_add.png");
                parameters.Add("ValidationMessage", _localize["A new zone has been created."].Value);
                parameters.Add("IsGroup", false);
            }
            var modal = _modalService.Show<GroupCreationComponent>(title, parameters);
            // The task stays pending until the dialog closes, so a caller awaiting
            // CreateGroupAsync resumes only then, and the dialog's result is discarded.
            await modal.Result;
        }
    }
}
