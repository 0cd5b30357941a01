namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Marks a model stored in the operational database.
    /// </summary>
    public interface IOperationalModel : IWmModel
    {
    }
}
