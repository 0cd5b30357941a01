/*
 * GNSS element data adds nothing beyond the shared customizable element fields.
 */
namespace Allanor.WaveManager.Data.Models.CustomizableData
{
    public class CustomizableGnssElementData : CustomizableElementData
    {
        #region Accessors

        #endregion
    }
}
