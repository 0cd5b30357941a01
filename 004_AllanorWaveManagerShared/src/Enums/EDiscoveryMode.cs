/*
 * Chooses where discovery runs: locally, remotely or both, with Local as 0 and so the default.
 */
using Allanor.WaveManager.Shared.Extensions;
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EDiscoveryMode
{
    [Description("Local")]
    Local = 0,

    [Description("Remote")]
    Remote = 1,

    [Description("Local and remote")]
    LocalAndRemote = 2,
}
