using Blazored.Toast.Services;

namespace Allanor.WaveManager.Client
{
    /// <summary>
    /// The toast calls pass a heading after the message; the toast service takes only a message, so
    /// the heading leads the message text. An empty heading leaves the message alone.
    /// </summary>
    public static class ToastServiceExtensions
    {
        public static void ShowError(this IToastService toastService, string message, string heading) => toastService.ShowError(WithHeading(message, heading));
        public static void ShowSuccess(this IToastService toastService, string message, string heading) => toastService.ShowSuccess(WithHeading(message, heading));
        public static void ShowWarning(this IToastService toastService, string message, string heading) => toastService.ShowWarning(WithHeading(message, heading));
        public static void ShowInfo(this IToastService toastService, string message, string heading) => toastService.ShowInfo(WithHeading(message, heading));

        private static string WithHeading(string message, string heading) => string.IsNullOrEmpty(heading) ? message : $"{heading}: {message}";
    }
}
