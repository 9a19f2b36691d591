/*
 * Fetches the Chrome for Testing listing of known-good versions, whose address comes from the
 * Chrome:DriverListingUrl setting or else the default, and parses it into ChromeRemotes. It also
 * downloads any URL's body as bytes, using the same injected HttpClient.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Precision.WbdoLauncher.Models;

namespace Precision.WbdoLauncher;

/// <summary>
/// Reads the Chrome-for-Testing listing (its address the setting Chrome:DriverListingUrl) and
/// downloads from it.
/// </summary>
public class ChromeHttpClient
{
    public const string DefaultListingUrl = "https://googlechromelabs.github.io/chrome-for-testing/known-good-versions-with-downloads.json";

    private readonly HttpClient _client;
    private readonly string _listingUrl;

    public ChromeHttpClient(HttpClient client, IConfiguration configuration)
    {
        _client = client;
        // A setting that is absent gives null, so the published default listing is used.
        _listingUrl = configuration["Chrome:DriverListingUrl"] ?? DefaultListingUrl;
    }

    public async Task<ChromeRemotes> GetChromeRemotesAsync()
    {
        var json = await _client.GetStringAsync(_listingUrl);
        // System.Text.Json matches property names case-sensitively by default, so the model's
        // lowercase names have to equal the listing's keys exactly. A listing whose body is the
        // JSON literal null deserializes to null and is turned into a JsonException.
        return JsonSerializer.Deserialize<ChromeRemotes>(json) ?? throw new JsonException("Empty Chrome listing");
    }

    /// <summary>
    /// The whole body is held in memory. ChromeUpdater opens it as a zip from there.
    /// </summary>
    public Task<byte[]> DownloadAsync(string url) => _client.GetByteArrayAsync(url);
}
