/*
 * Template update payload: the template hash, a base configuration URL and an optional array of
 * typed customizations.
 */
namespace Allanor.WaveManager.MqttData.Updates
{
    public class ConfigurationTemplateUpdateRequestData
    {
        #region Properties
        public string? ConfigurationTemplateHash { get; set; }
        public string? BaseConfigurationURL { get; set; }
        public CustomizationUpdateRequest[]? Customizations { get; set; }
        #endregion
    }
}
