/*
 * Cellular element data adds no fields to the shared customizable element data.
 */
namespace Allanor.WaveManager.Data.Models.CustomizableData
{
    public class CustomizableCellularElementData : CustomizableElementData
    {
        #region Accessors

        #endregion
    }
}
