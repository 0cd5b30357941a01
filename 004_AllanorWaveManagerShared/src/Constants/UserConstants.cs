namespace Allanor.WaveManager.Shared.Constants;

/// <summary>
/// Used to manage user configuration
/// </summary>
public class UserConstants
{
    /// <summary>
    /// Fixed user name for operations done by the system rather than by a person.
    /// </summary>
    public const string SystemUserName = "SYSTEM";

}
