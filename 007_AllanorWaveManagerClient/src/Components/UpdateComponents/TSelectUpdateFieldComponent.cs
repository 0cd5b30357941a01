using System.Linq.Expressions;

using Microsoft.AspNetCore.Components;

using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Tools;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    /// <summary>
    /// Renders a select element for a field to update; the options come from ChildContent, and
    /// change handling is inherited through OnInputChanged.
    /// </summary>
    public class TSelectUpdateFieldComponent<TValue> : TBaseUpdateFieldComponent<TValue>
    {
        /// <summary>
        /// Gets the Select field to update's render fragment.
        /// </summary>
        /// <returns>
        /// The render fragment of the Select field to update.
        /// </returns>
        protected override RenderFragment GetSpecificUpdateRenderFragment()
        {
            return builder =>
            {
                // select element.
                builder.OpenElement(0, "select");

                // Add classes and attributes.
                builder.AddAttribute(1, "id", $"inputNewUpdate{InputId}");
                builder.AddAttribute(2, "class", $"form-select");
                // Blazor omits a boolean attribute when its value is false, so the select is only
                // disabled while IsDisabled is true.
                builder.AddAttribute(3, "disabled", IsDisabled);

                // Sequence numbers must stay constant per call site so the renderer can diff
                // frames; keep them unique when adding attributes.
                builder.AddAttribute(4, "value", Value);

                // Add the handler for the value change.
                builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChanged));

                // Add child content.
                if(ChildContent != null)
                    builder.AddContent(6, ChildContent);

                builder.CloseElement();
            };
        }
    }
}
