using Allanor.WaveManager.Data.Models.Statuses;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models;

/// <summary>
/// Cellular element of a product. CurrentStatus holds live data and is not part of the
/// configuration.
/// </summary>
public class CellularElement : Element
{
    /// <summary>
    /// Instance of the type: CellularElementStatus or SimStarStatus
    /// Null for default value
    /// </summary>
    public CellularElementStatus? CurrentStatus { get; set; }


    /// <summary>
    /// Determines whether the elements share the same saved configuration.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>true if have the same configuration, false if otherwise.</returns>
    public override bool IsConfigurationEquals(Element element)
    {
        // Configurations match only when the other element is also a CellularElement and the base
        // comparison agrees.
        return ((element is not CellularElement) == false && base.IsConfigurationEquals(element));
    }


    /// <summary>
    /// Updates the configuration.
    /// </summary>
    /// <param name="element">saved element.</param>
    public override void UpdateConfiguration(Element element)
    {
        // Elements of another type are ignored, leaving this one unchanged.
        if (element is CellularElement)
        {
            base.UpdateConfiguration(element);
            // The status is cleared after a configuration change so a stale status is not shown
            // for the new settings.
            this.CurrentStatus = null;
        }
    }
}
