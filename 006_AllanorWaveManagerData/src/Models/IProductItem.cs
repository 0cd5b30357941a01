namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// An item of a product (element, interface) known by an id formatted from its product and name,
    /// whose configuration can be compared with and copied from another item.
    /// </summary>
    public interface IProductItem<T>
    {
        string FormattedId { get; }
        bool IsConfigurationEquals(T item);
        void UpdateConfiguration(T item);
    }
}
