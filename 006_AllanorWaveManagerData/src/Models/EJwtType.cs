namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Kind of a stored token: access or refresh.
    /// </summary>
    public enum EJwtType
    {
        Access,
        Refresh,
    }
}
