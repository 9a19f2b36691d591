using System.Text.Json;

namespace Precision.WbdoLauncher;

/// <summary>
/// Where the last Chrome window stood, kept in the app data folder so the next window opens there.
/// A Width of 0 means no place was saved yet.
/// </summary>
public record ChromeWindowLocation
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }

    private static string FilePath => Path.Combine(Chrome.GetAppDataDirectory(), "ChromeWindowLocation.json");

    public static ChromeWindowLocation Read()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<ChromeWindowLocation>(File.ReadAllText(FilePath)) ?? new();
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning("Couldn't read the Chrome window location: {message}", ex.Message);
        }
        return new();
    }

    public void UpdateAndSave(ChromeWindowLocation location)
    {
        X = location.X;
        Y = location.Y;
        Width = location.Width;
        Height = location.Height;
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
    }
}
