/*
 * Names the two file sharing directions; Description holds their lowercase form.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Communication.Data.FileSharing
{
    public enum EFileSharingOperation
    {
        [Description("download")]
        Download,
        [Description("upload")]
        Upload,
    }
}
