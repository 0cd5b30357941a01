namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Request data DTO for status setting update.
/// </summary>
public class StatusSettingUpdateRequestDTO: IUpdateRequestData
{
}
