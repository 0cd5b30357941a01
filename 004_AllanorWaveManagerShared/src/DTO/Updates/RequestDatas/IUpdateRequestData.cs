namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Marks the data of a single update request, shared by every product the update targets.
/// </summary>
public interface IUpdateRequestData
{
}
