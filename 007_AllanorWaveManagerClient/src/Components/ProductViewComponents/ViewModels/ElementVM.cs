/*
 * Read-only view of an element DTO that turns enum values into description text and can be cast
 * back to the wrapped DTO. It also tells whether the element's Name appears in a list of
 * network-associated interface names.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using System.Collections.Generic;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class ElementVM
    {
        ElementDTO _model;

        /// <summary>
        /// The cast returns the same DTO instance the view model wraps.
        /// </summary>
        public static explicit operator ElementDTO(ElementVM vm) => vm._model;
        public ElementVM(ElementDTO dto)
        {
            _model = dto;
        }

        public string Type => _model.Type.GetDescription();

        public EElementType ElementType => _model.Type;

        public string MacAddress => _model.MacAddress ?? string.Empty;

        public string Status => _model.State.GetDescription();

        public string Label => _model.Label;

        public int Id => _model.Id;

        public string Name => _model.Name;

        public string ProductId => _model.ProductId;

        /// <summary>
        /// A null list gives false; otherwise the match is exact on Name, so ["eth0"] highlights an
        /// element named "eth0" but not "ETH0".
        /// </summary>
        public bool IsHighLighted(List<string> networkAssociatedInterfaceNames)
        {
            return networkAssociatedInterfaceNames != null && networkAssociatedInterfaceNames.Contains(Name);
        }
    }
}
