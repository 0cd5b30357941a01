/*
 * The SIM in use: none, card one, card two, or a data SIM. None is 0, so it is the default.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums
{
    public enum ECurrentSim
    {
        [Description("None")]
        None = 0,
        [Description("Sim Card 1")]
        Sim1 = 1,
        [Description("Sim Card 2")]
        Sim2 = 2,
        [Description("Data Sim")]
        DataSim = 3,
    }
}
