/*
 * Lists the outcome states of a file sharing operation; the values run from 0 to 4 in declaration
 * order, and each Description attribute holds readable text.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Communication.Data.FileSharing.Aws
{
    public enum EAwsFileSharingOperationState
    {
        [Description("Done")]
        OK,
        [Description("Mal formatted input data")]
        MalFormattedInputData,
        [Description("Not found")]
        NotFound,
        [Description("Already exists")]
        AlreadyExists,
        [Description("Internal error")]
        InternalError
    }
}
