/*
 * Lists the outcomes of device provisioning operations such as registration, association and
 * license state changes. OK through LicenseAleadyDeactivated take the values 0 to 7 in declaration
 * order, while InternalError is pinned to 100, so numeric checks must not assume the values are
 * contiguous.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws
{
    public enum EAwsProvisioningOperationState
    {
        [Description("Done")]
        OK,
        [Description("Mal formatted input data")]
        MalFormattedInputData,
        [Description("Not registered")]
        NotRegistered,
        [Description("Not associated")]
        NotAssociated,
        [Description("Already registered")]
        AlreadyRegistered,
        [Description("Already associated")]
        AlreadyAssociated,
        [Description("License already activated")]
        LicenseAleadyActivated,
        [Description("License already deactivated")]
        LicenseAleadyDeactivated,
        [Description("Internal error")]
        InternalError = 100
    }
}
