/*
 * Declares an empty class with no members, state or behavior.
 */
namespace Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;

public class AppSettingsClient
{
}
