/*
 * Editable field whose control is a single-file picker that shows the picked file's name beside
 * it. Picking a file marks the field selected and sends the file object as the value. Unchecking
 * the selection box clears the shown name and sends null, so the parent holds no file for an
 * unselected field. The file name is kept in this component, not in Value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SharedEditableComponents
{
    public class TFileSelectionFieldComponent<TValue> : TBaseEditableFieldComponent<TValue>
    {
        /// <summary>
        /// Name shown in the label; it stays empty until a file is picked.
        /// </summary>
        private string _selectedFileName = string.Empty;

        /// <summary>
        /// A cancelled pick gives no file, which clears the selection and sends null as the
        /// value.
        /// </summary>
        protected async Task OnFileSelectionChanged(InputFileChangeEventArgs args)
        {
            // A FileCount above zero means a file was given. With multiple turned off, only
            // args.File is used.
            var file = args.FileCount > 0 ? args.File : null;
            IsSelected = file != null;
            _selectedFileName = file?.Name ?? string.Empty;
            await OnSelectionChanged.InvokeAsync(IsSelected);
            await OnValueChanged.InvokeAsync(file);
        }

        protected override RenderFragment GetSpecificEditableRenderFragment()
        {
            return (builder) =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "custom-file");
                builder.AddAttribute(2, "id", "inputNewElement" + InputId);
                builder.OpenComponent<InputFile>(3);
                builder.AddAttribute(4, "id", "inputGroupFile");
                builder.AddAttribute(5, "class", "custom-file-input");
                builder.AddAttribute(6, "multiple", false);
                // The picker is disabled when the field is disabled or when editing is turned off.
                builder.AddAttribute(7, "disabled", IsDisabled || !IsEditionActivated);
                builder.AddAttribute(8, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, (e) => OnFileSelectionChanged(e)));
                builder.CloseComponent();
                builder.OpenElement(9, "label");
                builder.AddAttribute(10, "class", "custom-file-label");
                builder.AddAttribute(11, "for", "inputGroupFile");
                builder.AddAttribute(12, "aria-describedby", "inputGroupFileAddon02");
                builder.AddContent(13, _selectedFileName);
                builder.CloseElement();
                builder.CloseElement();
            };
        }


        /// <summary>
        /// Overrides the base toggle so that unselecting also drops the file. The parent first gets
        /// false, then a null value, and the shown name is reset. Selecting again sends no value
        /// until a new file is picked.
        /// </summary>
        protected override async Task OnSelectionFieldChanged()
        {
            IsSelected = !IsSelected;
            await OnSelectionChanged.InvokeAsync(IsSelected);

            if (!IsSelected)
            {
                await OnValueChanged.InvokeAsync(null);
                _selectedFileName = string.Empty;
            }
        }

    }
}
