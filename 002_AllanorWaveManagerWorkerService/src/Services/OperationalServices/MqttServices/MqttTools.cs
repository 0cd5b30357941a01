/*
 * Builds an MQTT storage path under the application's base directory, creates it if missing and
 * returns it.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;

public static class MqttTools
{
	public static string CreateAndGetMqttStorageFolderPath()
	{
		var commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		var mqttStorageFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ALLANOR", "WaveManager4", "mqtt");

		// CreateDirectory also creates missing parent folders and does nothing if the folder
		// exists.
		Directory.CreateDirectory(mqttStorageFolderPath);

		return mqttStorageFolderPath;
	}
}
