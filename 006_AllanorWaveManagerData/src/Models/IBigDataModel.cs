namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Marks a model stored in the bulk measurement database.
    /// </summary>
    public interface IBigDataModel : IWmModel
    {
    }
}
