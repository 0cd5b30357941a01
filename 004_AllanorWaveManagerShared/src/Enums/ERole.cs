/*
 * Defines user roles; admin is the only member, with value 0.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ERole {
    [Description("Admin")]
    admin
}
