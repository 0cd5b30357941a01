using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels;

/// <summary>
/// Defines the different types of reference configurations.
/// </summary>
public enum EReferenceConfigurationType
{
    /// <summary>
    /// Description text serves as the display label for each kind of configuration.
    /// </summary>
    [Description("Product Reference Configuration")]
    ProductReferenceConfiguration,

    [Description("Model Reference Configuration")]
    ModelReferenceConfiguration
}
