/*
 * One customization: an EUpdateType tag and untyped Data paired with it.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Updates
{
    public class CustomizationUpdateRequest
    {
        public EUpdateType Type { get; set; }
        public object? Data { get; set; }
    }
}
