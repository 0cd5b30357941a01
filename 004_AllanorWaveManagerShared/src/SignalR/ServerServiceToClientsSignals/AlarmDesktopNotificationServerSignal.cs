/*
 * Carries an alarm setting id, a product id and a description. GetId joins the type name, the
 * setting id and the product id, with a null product id treated as empty, so setting 7 with
 * product "P1" yields "AlarmDesktopNotificationServerSignal7P1". MustBeHandledInstantly returns
 * true.
 */
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;

public class AlarmDesktopNotificationServerSignal : ISignal
{
    private static int _notificationIndex = 0;

    public AlarmDesktopNotificationServerSignal()
    {
        _notificationIndex++;
    }

    public int AlarmSettingId { get; set; }
    public string ProductId { get; set; }
    public string Description { get; set; }

    public string GetId()
    {
        return GetType().Name + AlarmSettingId.ToString() + (ProductId ?? string.Empty);
    }

    public bool MustBeHandledInstantly()
    {
        return true;
    }
}
