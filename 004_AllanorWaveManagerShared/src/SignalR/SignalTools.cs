/*
 * Holds one shared interval of 2,500 milliseconds as a mutable static field.
 */
namespace Allanor.WaveManager.Shared.SignalR;

public class SignalTools
{
    public static int SIGNAL_MANAGING_INTERVALL_MS = 2_500;
}
