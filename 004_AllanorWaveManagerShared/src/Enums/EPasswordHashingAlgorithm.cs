/*
 * Selects the password hashing algorithm; Default is 0, so an unset value reads as Default.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EPasswordHashingAlgorithm
{
    [Description("Default")]
    Default = 0,

    [Description("BCrypt")]
    BCrypt = 1,

    [Description("PBKDF2_AfterUlTraPlus5sec")]
    PBKDF2_AfterUlTraPlus5sec = 2,
}
