/*
 * Builds the status setting request, which carries no fields, so each call returns a new empty
 * DTO.
 */
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class StatusSettingUpdateDataVM
    {
        public StatusSettingUpdateRequestDTO GetUpdateRequestDTO()
        {
            return new StatusSettingUpdateRequestDTO();
        }
    }
}
