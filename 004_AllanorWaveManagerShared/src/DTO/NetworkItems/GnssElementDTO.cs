namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.DTO.Status;

/// <summary>
/// This class defines a network element. Network elements are running interfaces on a product.
/// </summary>
public class GnssElementDTO : ElementDTO
{
}
