/*
 * Actions for LED tracking, with display text on every value except None.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.LedTrackingComponents
{
    public enum ELedTrackingAction
    {
        None = 0,
        [Description("Activate")]
        Activate = 1,
        [Description("Desactivate")]
        Desactivate = 2,
    }
}
