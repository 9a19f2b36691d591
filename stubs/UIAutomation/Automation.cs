// Stand-in for Windows UI Automation (UIAutomationClient/Types are not in Mono), non-Windows builds
// only. Its desktop is the one the WBDO stand-in server holds (stubs/wbdo): empty, or, while the
// playback page's Import has the open-file dialog open, one window "Macros" with the dialog's tree
// under it ("#32770" → "ComboBoxEx32" → "ComboBox" → "Edit"), whose Edit takes a value through
// ValuePattern. The server's address is UIAUTOMATION_STANDIN_URL, by default this machine's.
// As Windows' dialog holds the keyboard focus while it is typed into, the stand-in takes the X input
// focus from every window (back to the pointer root) when a value is handed to it, so the keys the
// launcher sends to the dialog next (SendKeys) reach none of its own windows.
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Windows.Automation
{
    public class AutomationPattern
    {
    }

    public class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new();

        /// <summary>
        /// Hands the value to the dialog: a folder moves the dialog there; a file name opens that
        /// file from the dialog's folder and closes the dialog. With no dialog open it goes nowhere.
        /// </summary>
        public void SetValue(string value)
        {
            Desktop.Client().UploadString(Desktop.Url, value);
            Desktop.TakeKeyboardFocus();
        }
    }

    public class AutomationElement
    {
        /// <summary>The desktop, then each element of the dialog's tree, each the only child of the one before.</summary>
        private static readonly (string Name, string ClassName)[] Tree =
        {
            ("Desktop", "#32769"), ("Macros", "Chrome_WidgetWin_1"), ("Open", "#32770"), ("", "ComboBoxEx32"), ("", "ComboBox"), ("File name:", "Edit")
        };

        private readonly int _depth;

        private AutomationElement(int depth) => _depth = depth;

        public static AutomationElement RootElement { get; } = new(0);

        public AutomationElementInformation Current => new(Tree[_depth].Name, Tree[_depth].ClassName);

        internal AutomationElement? FirstChild => _depth + 1 < Tree.Length && Desktop.IsDialogOpen() ? new(_depth + 1) : null;

        /// <summary>Only the dialog's Edit offers a pattern, ValuePattern.</summary>
        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = _depth == Tree.Length - 1 && pattern == ValuePattern.Pattern ? new ValuePattern() : null!;
            return patternObject != null;
        }

        public readonly struct AutomationElementInformation
        {
            public AutomationElementInformation(string name, string className)
            {
                Name = name;
                ClassName = className;
            }

            public string Name { get; }
            public string ClassName { get; }
        }
    }

    public class TreeWalker
    {
        public static readonly TreeWalker RawViewWalker = new();

        public AutomationElement? GetFirstChild(AutomationElement element) => element.FirstChild;

        public AutomationElement? GetNextSibling(AutomationElement element) => null;
    }

    /// <summary>The stand-in desktop as the WBDO stand-in server holds it.</summary>
    internal static class Desktop
    {
        internal static readonly string Url = Environment.GetEnvironmentVariable("UIAUTOMATION_STANDIN_URL") ?? "http://127.0.0.1:8080/_standin/desktop";

        internal static WebClient Client() => new() { Encoding = Encoding.UTF8 };

        /// <summary>The server answers the open dialog's folder, and nothing while none is open.</summary>
        internal static bool IsDialogOpen() => Client().DownloadString(Url).Length > 0;

        internal static void TakeKeyboardFocus()
        {
            var display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero)
                return;
            XSetInputFocus(display, PointerRoot, RevertToPointerRoot, IntPtr.Zero);
            XCloseDisplay(display);
        }

        private static readonly IntPtr PointerRoot = new(1);
        private const int RevertToPointerRoot = 1;

        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11")]
        private static extern int XSetInputFocus(IntPtr display, IntPtr focus, int revertTo, IntPtr time);

        [DllImport("libX11")]
        private static extern int XCloseDisplay(IntPtr display);
    }
}
