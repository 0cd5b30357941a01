/*
 * Generic update field whose value is a single file picked through an InputFile control. Choosing
 * a file sets IsSelected to whether one was chosen and shows its name in the label. It then
 * reports the selection, and after that the file, to the parent through the inherited callbacks.
 * Toggling the selection off reports a null value and clears the shown name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    // Shared component - has no markup but only code

    public class TFileSelectionUpdateFieldComponent<TValue> : TBaseUpdateFieldComponent<TValue>
    {
        private string _selectedFileName = string.Empty;


        /// <summary>
        /// args.File is read only when FileCount is above zero; with no file, the reported value is
        /// null and IsSelected becomes false. The selection is raised before the value.
        /// </summary>
        protected async Task OnFileSelectionChanged(InputFileChangeEventArgs args)
        {
            var file = args.FileCount > 0 ? args.File : null;
            IsSelected = file != null;
            _selectedFileName = file?.Name ?? string.Empty;

            await OnSelectionChanged.InvokeAsync(IsSelected);
            await OnValueChanged.InvokeAsync(file);
        }

        protected override RenderFragment GetSpecificUpdateRenderFragment()
        {
            return (builder) =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "custom-file");
                builder.AddAttribute(2, "id", $"inputNewElement{InputId}");

                builder.OpenComponent<InputFile>(3);
                builder.AddAttribute(4, "id", "inputGroupFile");
                builder.AddAttribute(5, "class", "custom-file-input");
                builder.AddAttribute(6, "multiple", false);
                builder.AddAttribute(7, "disabled", IsDisabled);
                builder.AddAttribute(8, "OnChange", EventCallback.Factory.Create(this, (InputFileChangeEventArgs e) => OnFileSelectionChanged(e)));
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
        /// Toggling on reports only the selection; toggling off also reports a null value, so the
        /// parent drops any file chosen earlier.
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
