// Stand-in for Windows UI Automation (UIAutomationClient/Types are not in Mono), non-Windows builds
// only: a plain desktop with no native windows, so lookups of a native dialog find nothing.
namespace System.Windows.Automation
{
    public class AutomationPattern
    {
    }

    public class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new();

        public void SetValue(string value)
        {
        }
    }

    public class AutomationElement
    {
        public static AutomationElement RootElement { get; } = new();

        public AutomationElementInformation Current => new(string.Empty, string.Empty);

        /// <summary>The desktop itself offers no pattern.</summary>
        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = null!;
            return false;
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

        public AutomationElement? GetFirstChild(AutomationElement element) => null;

        public AutomationElement? GetNextSibling(AutomationElement element) => null;
    }
}
