using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    /// <summary>
    /// Update component logic that allows for update sorting
    /// </summary>
    public abstract class BaseSortableUpdateComponent : BaseUpdateComponent
    {
        /// <summary>
        /// Item from which drag is initialized
        /// </summary>
        protected ProductUpdateVM _dragFromProductUpdateVM;
        

        /// <summary>
        /// Executes when the dragged element has entered the current ProductUpdateVM's area
        /// </summary>
        protected void OnContainerDragEnter(DragEventArgs e, ProductUpdateVM itm)
        {
            itm.CssClass = "dropover";
        }
        /// <summary>
        /// Executes when the dragged element has left the current ProductUpdateVM's area
        /// </summary>
        protected void OnContainerDragLeave(DragEventArgs e, ProductUpdateVM itm)
        {
            itm.CssClass = "";
        }
        /// <summary>
        /// Executes when the dragged element is dropped on the current ProductUpdateVM
        /// </summary>
        protected void OnContainerDrop(DragEventArgs e, ProductUpdateVM dropto)
        {
            // The highlight is cleared before the self-drop check so that dropping an item onto
            // itself still removes the drop style.
            dropto.CssClass = "";

            //if we drag and drop the object over itself, do nothing
            if (_dragFromProductUpdateVM == dropto)
                return;

            // The target index is looked up before removing, so the item takes the target's slot
            // in either direction, for example moving item 0 onto item 2 in a list of four puts
            // it at index 2.
            int indexToInsertAt = _productUpdateVMs.IndexOf(dropto);
            _productUpdateVMs.Remove(_dragFromProductUpdateVM);
            _productUpdateVMs.Insert(indexToInsertAt, _dragFromProductUpdateVM);

            StateHasChanged();
        }
        /// <summary>
        /// Executes when drag operation starts
        /// </summary>
        protected void OnItemDragStart(DragEventArgs e, ProductUpdateVM dragfrom)
        {
            // Keeps the dragged item until the next drag starts; a drop that arrives without a
            // drag start from this list would remove and insert a stale or null item.
            _dragFromProductUpdateVM = dragfrom;
        }
    }
}
