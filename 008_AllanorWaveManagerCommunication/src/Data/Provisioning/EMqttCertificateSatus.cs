/*
 * INACTIVE (0) is described as Invalid and ACTIVE (1) as Valid.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Communication.Data.Provisioning
{
    public enum EMqttCertificateSatus
    {
        [Description("Invalid")]
        INACTIVE,
        [Description("Valid")]
        ACTIVE
    }
}
