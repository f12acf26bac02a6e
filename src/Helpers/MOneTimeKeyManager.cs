using System.Net.Http.Json;
using Metis.WebUI.Shared.Authorization;

namespace SharedUI.Helpers;

/// <summary>Asks the API for a single-use key of the signed-in user, which the report service redeems.</summary>
public class MOneTimeKeyManager
{
    private readonly HttpClient http;

    public MOneTimeKeyManager(HttpClient http) { this.http = http; }

    /// <summary>A fresh key; an empty one when the API gives none.</summary>
    public async Task<OneTimeKey> GetOTKAsync()
    {
        var response = await http.GetAsync("api/onetimekey");
        if (!response.IsSuccessStatusCode)
            return new OneTimeKey();
        return await response.Content.ReadFromJsonAsync<OneTimeKey>() ?? new OneTimeKey();
    }
}
