using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.UserComponents;

/// <summary>
/// SessionError is kept separate from InError, which lets a session failure be told apart from a
/// login error.
/// </summary>
public enum LoginStep
{
    None = 0,
    Validating = 1,
    InError = 2,
    IsOK = 3,
    SessionError = 4
}
