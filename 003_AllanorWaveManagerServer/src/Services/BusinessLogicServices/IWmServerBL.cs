namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Marks the server business classes; Startup registers every concrete one as scoped.
    /// </summary>
    public interface IWmServerBL
    {
    }
}
