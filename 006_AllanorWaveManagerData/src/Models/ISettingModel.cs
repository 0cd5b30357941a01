namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// A setting model whose table is filled with default rows when it is found empty.
    /// </summary>
    public interface ISettingModel<T>
    {
        List<T> GetDefaultValues();
    }
}
