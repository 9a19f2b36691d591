using Precision.WbdoLauncher.Data;

namespace Precision.WbdoLauncher;

/// <summary>
/// The terminal's macro file: its macros under "macros".
/// </summary>
internal class Macros
{
    public List<Macro> macros { get; set; } = new();
}

/// <summary>
/// A named list of steps played into the terminal: text to type, or a key to press.
/// </summary>
internal class Macro
{
    public string name { get; set; } = string.Empty;
    public List<MacroStep> steps { get; set; } = new();
}

internal class MacroStep
{
    public string type { get; set; } = string.Empty;
    public string value { get; set; } = string.Empty;
}

internal static class MacroFactory
{
    /// <summary>
    /// One login macro per dealer that has a terminal ID and password: the ID, Tab, the password,
    /// Enter.
    /// </summary>
    public static IEnumerable<Macro> CreateMultipleLoginMacros(Dictionary<Dealer, Dictionary<string, string>> dealerAndIDPVals)
    {
        foreach (var pair in dealerAndIDPVals)
        {
            if (!pair.Value.TryGetValue("ConcID", out var id) || !pair.Value.TryGetValue("ConcPW", out var password))
                continue;
            yield return new Macro
            {
                name = $"{pair.Key.DealerCode} {pair.Key.DealerName}",
                steps =
                {
                    new MacroStep { type = "text", value = id },
                    new MacroStep { type = "key", value = "Tab" },
                    new MacroStep { type = "text", value = password },
                    new MacroStep { type = "key", value = "Enter" }
                }
            };
        }
    }
}
