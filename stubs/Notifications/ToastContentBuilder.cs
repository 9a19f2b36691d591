// Stand-in for Microsoft.Toolkit.Uwp.Notifications (its restore fails here): Windows' notification
// centre isn't on this machine, so a shown toast writes its lines to the log.
using Serilog;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public class ToastNotification
    {
        public DateTimeOffset? ExpirationTime { get; set; }
    }

    public class ToastContentBuilder
    {
        private readonly List<string> _lines = new();

        public ToastContentBuilder AddText(string text)
        {
            _lines.Add(text);
            return this;
        }

        public void Show(Action<ToastNotification> customize)
        {
            var toast = new ToastNotification();
            customize(toast);
            Log.Warning("Toast: {lines} (expires {expiration})", string.Join(" | ", _lines), toast.ExpirationTime);
        }
    }
}
