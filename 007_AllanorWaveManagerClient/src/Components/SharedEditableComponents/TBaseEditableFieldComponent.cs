/*
 * Base for one labeled form row: a label, then an input group holding the control that the derived
 * class supplies through GetSpecificEditableRenderFragment, plus an optional checkbox that marks
 * the field as selected. Selection and value reach the parent through OnSelectionChanged and
 * OnValueChanged. Entering a value also marks the field selected, and the selection callback fires
 * before the value callback. Derived classes wire their control's change event to OnInputChanged
 * and read IsDisabled, IsEditionActivated and Value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SharedEditableComponents
{
    
        public abstract class TBaseEditableFieldComponent<TValue> : WMComponentBase
        {
            [Inject]
            private IJSRuntime JSRuntime { get; set; }

            [Parameter]
            public string InputId { get; set; }

            [Parameter]
            public string InputLabel { get; set; }

            [Parameter]
            public bool IsSelectionActivated { get; set; }

            /// <summary>
            /// Defaults to true. Derived controls disable their input when this is false, while the
            /// checkbox follows only IsDisabled.
            /// </summary>
            [Parameter]
            public bool IsEditionActivated { get; set; } = true;

            /// <summary>
            /// The component also writes this itself when a value is entered or the checkbox is
            /// clicked.
            /// </summary>
            [Parameter]
            public bool IsSelected { get; set; }

            [Parameter]
            public bool IsDisabled { get; set; }

            [Parameter]
            public TValue Value { get; set; }

            [Parameter]
            public RenderFragment ChildContent { get; set; }

            [Parameter]
            public EventCallback<bool> OnSelectionChanged { get; set; }

            [Parameter]
            public EventCallback<object> OnValueChanged { get; set; }

            protected async Task OnInputChanged(ChangeEventArgs args)
            {
                // For file changed, OnChanged is called evene for Cancel action... In that case, args.Value is null
                if (args.Value != null)
                {
                    IsSelected = true; // If we have set a value, we consider that we want to set it on device
                    await OnSelectionChanged.InvokeAsync(IsSelected);
                    // args.Value is sent as received, for example the string from an input or
                    // select, without conversion to TValue.
                    await OnValueChanged.InvokeAsync(args.Value);
                }
            }

            /// <summary>
            /// Virtual so a derived field can also clear its value when it is unselected. The
            /// toggle flips the current flag, so true becomes false and false becomes true.
            /// </summary>
            protected virtual async Task OnSelectionFieldChanged()
            {
                IsSelected = !IsSelected;
                await OnSelectionChanged.InvokeAsync(IsSelected);
            }

        /// <summary>
        /// Called on each render from inside the input group; the returned fragment is the editable
        /// control itself.
        /// </summary>
        protected abstract RenderFragment GetSpecificEditableRenderFragment();

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
            {
                __builder.OpenElement(0, "label");
                __builder.AddAttribute(1, "for", "inputNewElement" + this.InputId);
                __builder.AddAttribute(2, "class", "col-form-label col-md-2 mb-0 mb-md-2");
                __builder.AddContent(3, this.InputLabel);
                __builder.CloseElement();
                __builder.AddMarkupContent(4, "\r\n");
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "col-md-4 mb-0 mb-md-2");
                __builder.OpenElement(7, "div");
                // A selected field gets a primary-colored rounded border around the whole group;
                // an unselected field gets no extra class.
                __builder.AddAttribute(8, "class", "input-group " + (this.IsSelected ? "border border-primary rounded" : ""));
                __builder.AddContent(9, GetSpecificEditableRenderFragment());
            // The checkbox is rendered only when selection is enabled. It reflects IsSelected and
            // toggles it on click through OnSelectionFieldChanged.
            if (this.IsSelectionActivated)
                {
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "input-group-append rounded-right " + (this.IsSelected ? "alert-primary" : "alert-light"));
                __builder.AddAttribute(12, "disabled", this.IsDisabled);
                __builder.OpenElement(13, "input");
                __builder.AddAttribute(14, "type", "checkbox");
                __builder.AddAttribute(15, "class", "custom-checkbox ms-2 me-2");
                __builder.AddAttribute(16, "disabled", this.IsDisabled);
                __builder.AddAttribute(17, "checked", this.IsSelected);
                __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<Task>(OnSelectionFieldChanged)));
                __builder.CloseElement();
                __builder.CloseElement();
                }
                // Closes the input group, then the column div opened after the label.
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
}
