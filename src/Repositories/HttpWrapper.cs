/*
 * Wraps GET requests to a client created by name from the injected factory. Each call returns a
 * ResponseHttpWrapper holding the deserialised body, an error flag and the raw response message.
 * JSON property names are matched case-insensitively.
 */
using System.Text.Json;

namespace SharedUI.Repositories;

public class HttpWrapper : IHttpWrapper
{
    private readonly HttpClient _httpClient;

    public HttpWrapper(IHttpClientFactory httpFactory) { _httpClient = httpFactory.CreateClient("Brabenia.WebUI.ServerAPI"); }

    /// <summary>
    /// This expression-bodied property builds a new options instance every time it is read.
    /// </summary>
    private JsonSerializerOptions JsonSerializerOptionsDefault => new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// The body is read fully as a string before deserialising. An empty or malformed body throws a
    /// JsonException, which Get catches.
    /// </summary>
    private async Task<T?> DeserializarResponse<T>(HttpResponseMessage httpResponseMessage, JsonSerializerOptions jsonSerializerOptions) { string respuestaStr = await httpResponseMessage.Content.ReadAsStringAsync(); return JsonSerializer.Deserialize<T>(respuestaStr, jsonSerializerOptions); }
    public async Task<ResponseHttpWrapper<T>> Get<T>(string url)
    {
        // This call sits outside the try block, so an exception raised while sending the request
        // reaches the caller instead of becoming an error result.
        var httpResponseMessage = await _httpClient.GetAsync(url);
        try
        {
            if (httpResponseMessage == null)
                return new ResponseHttpWrapper<T>(default,
                                                  true,
                                                  httpResponseMessage);
            // For a 2xx status, the error flag is false even when the body deserialises to null,
            // for example when the body is the JSON literal null.
            if (httpResponseMessage.IsSuccessStatusCode)
            {
                T? response = await DeserializarResponse<T>(httpResponseMessage, JsonSerializerOptionsDefault);
                return new ResponseHttpWrapper<T>(response!,
                                                  false,
                                                  httpResponseMessage);
            }

            // For a non-success status, the body is not read; the result carries the default value
            // and the error flag is true.
            return new ResponseHttpWrapper<T>(default!,
                                              true,
                                              httpResponseMessage);
            
        }
        catch (Exception)
        {
            // A deserialisation failure is returned as an error result that still carries the
            // original response message.
            return new ResponseHttpWrapper<T>(default!,
                                              true,
                                              httpResponseMessage);
        }

    }
}
