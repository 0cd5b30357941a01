namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Marks a model stored in the shared database.
    /// </summary>
    public interface ISharedModel : IWmModel
    {
    }
}
