/*
 * Plain data holder for MQTT message counts and sizes in kilobytes; nothing here computes or
 * updates them.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;

public class MqttStatistics
{
    public int ReceivedMessagesNumber { get; set; }
    public int SentMessagesNumber { get; set; }
    public double ReceivedMessagesTotalSize_Kb { get; set; }
    public double ReceivedMessagesAverageSize_Kb { get; set; }
    public int ReceivedMessagesExceedingSizeNumber { get; set; }
}
