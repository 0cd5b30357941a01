/*
 * Holds the shared editable fields of a physical element and is the base for cellular and GNSS
 * element data; the factory also creates it directly for Ethernet elements.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.CustomizableData
{
    public class CustomizableElementData
    {
        #region Accessors

        public string Name { get; set; } = default!;
        public EState State { get; set; } = default!;
        public string Label { get; set; } = default!;
        public int? MTU_O { get; set; }

        #endregion
    }
}
