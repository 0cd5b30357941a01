/*
 * Lists user roles. The numbers skip 4, so Guest is 5, and no role is 0, the default of an unset
 * value.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EUserRole
{
    [Description("Administrator")]
    Administrator = 1,

    [Description("Editor")]
    Editor = 2,

    [Description("Viewer")]
    Viewer = 3,

    [Description("Guest")]
    Guest = 5,
}
