namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Marks a model stored in the user database.
    /// </summary>
    public interface IUserModel : IWmModel
    {
    }
}
