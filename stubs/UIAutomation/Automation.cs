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

        private readonly AutomationElement _element;

        private ValuePattern(AutomationElement element) => _element = element;

        internal static ValuePattern For(AutomationElement element) => new(element);

        public void SetValue(string value) => _element.Value = value;
    }

    public class AutomationElement
    {
        public static AutomationElement RootElement { get; } = new(string.Empty, string.Empty);

        internal readonly List<AutomationElement> Children = new();

        internal AutomationElement(string name, string className)
        {
            Current = new AutomationElementInformation(name, className);
        }

        public AutomationElementInformation Current { get; }

        internal string Value { get; set; } = string.Empty;

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = ValuePattern.For(this);
            return pattern == ValuePattern.Pattern;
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

        public AutomationElement? GetFirstChild(AutomationElement element) => element.Children.FirstOrDefault();

        public AutomationElement? GetNextSibling(AutomationElement element) =>
            Parent(AutomationElement.RootElement, element) is { } parent
                ? parent.Children.SkipWhile(x => x != element).Skip(1).FirstOrDefault()
                : null;

        private static AutomationElement? Parent(AutomationElement node, AutomationElement child) =>
            node.Children.Contains(child) ? node : node.Children.Select(x => Parent(x, child)).FirstOrDefault(x => x != null);
    }
}
