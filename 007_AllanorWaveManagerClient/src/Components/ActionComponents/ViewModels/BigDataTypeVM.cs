/*
 * Pairs a big data type with a flag that marks whether it is selected.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ActionComponents.ViewModels
{
    public class BigDataTypeVM
    {
        public bool IsSelected { get; set; }
        public EBigDataType BigDataType { get; set; }
    }
}
