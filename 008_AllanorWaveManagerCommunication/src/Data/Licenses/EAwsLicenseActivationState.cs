/*
 * Lists license activation outcomes; OK through AlreadyActivated take the values 0 to 3, while
 * InternalError is pinned to 100, which leaves a gap.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Communication.Data.Licenses
{
    public enum EAwsLicenseActivationState
    {
        [Description("Done")]
        OK,
        [Description("Mal formatted input data")]
        MalFormattedInputData,
        [Description("Not found")]
        NotFound,
        [Description("Already activated")]
        AlreadyActivated,
        [Description("Internal error")]
        InternalError = 100
    }
}
