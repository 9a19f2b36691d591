using System.Net;
using System.Text.Json;
using Precision.WbdoLauncher.Data;

namespace Precision.WbdoLauncher;

/// <summary>
/// Reads the IDP sheet through the Google Sheets values request. The IDP settings name the request's
/// base address (SheetsApiUrl), the sheet (SpreadsheetId), the range (Range), the key (ApiKey), the
/// header of the dealer name column (DealerNameColumn) and, as "Column:Key" = header, the cells to
/// return (Column:ConcID, Column:ConcPW).
/// </summary>
internal static class GoogleFactory
{
    private const string ColumnPrefix = "Column:";

    public static IList<IList<object>> ReadIDPSheet(IDPSettings[] settings)
    {
        var url = $"{Setting(settings, "SheetsApiUrl").TrimEnd('/')}/{Uri.EscapeDataString(Setting(settings, "SpreadsheetId"))}" +
                  $"/values/{Uri.EscapeDataString(Setting(settings, "Range"))}?key={Uri.EscapeDataString(Setting(settings, "ApiKey"))}";
        using var client = new WebClient();
        using var document = JsonDocument.Parse(client.DownloadString(url));
        if (!document.RootElement.TryGetProperty("values", out var rows))
            return new List<IList<object>>();
        return rows.EnumerateArray()
            .Select(row => (IList<object>)row.EnumerateArray().Select(cell => (object)cell.ToString()).ToList())
            .ToList();
    }

    /// <summary>
    /// The first row holds the headers; the dealer's row is found by name and each wanted cell by
    /// its column's header. A dealer not in the sheet throws.
    /// </summary>
    public static Dictionary<string, string> ParseIDPSheet(string dealerName, IList<IList<object>> values, IDPSettings[] settings)
    {
        var headers = values.FirstOrDefault()?.Select(x => x.ToString().Trim()).ToList()
                      ?? throw new InvalidOperationException("The IDP sheet is empty");
        var nameColumn = headers.IndexOf(Setting(settings, "DealerNameColumn"));
        var row = values.Skip(1).FirstOrDefault(x => nameColumn >= 0 && nameColumn < x.Count &&
                                                     string.Equals(x[nameColumn].ToString().Trim(), dealerName, StringComparison.OrdinalIgnoreCase))
                  ?? throw new KeyNotFoundException($"{dealerName} is not in the IDP sheet");

        var result = new Dictionary<string, string>();
        foreach (var column in settings.Where(x => x.Property.StartsWith(ColumnPrefix)))
        {
            var index = headers.IndexOf(column.Value);
            if (index >= 0 && index < row.Count && row[index].ToString().Length > 0)
                result[column.Property.Substring(ColumnPrefix.Length)] = row[index].ToString();
        }
        return result;
    }

    private static string Setting(IDPSettings[] settings, string property) =>
        settings.FirstOrDefault(x => x.Property == property)?.Value
        ?? throw new KeyNotFoundException($"IDP setting '{property}' is missing");
}
