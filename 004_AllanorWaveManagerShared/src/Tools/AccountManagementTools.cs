namespace Allanor.WaveManager.Shared.Tools;

/// <summary>
/// Provides access management's references.
/// </summary>
public static class AccountManagementTools
{
    /// <summary>
    /// Url of the Account page
    /// </summary>
    public const string ACCOUNT_PAGE_URL = "Account";
    /// <summary>
    /// Username query key
    /// </summary>
    public const string USERNAME_QUERY_KEY = "UserName";
    /// <summary>
    /// Reset password token
    /// </summary>
    public const string TOKEN_QUERY_KEY = "Token";
}
