/*
 * Outcome of a wrapped HTTP call: the typed payload, an error flag that callers check before
 * reading Response, and the raw message.
 */
namespace SharedUI.Repositories;

public class ResponseHttpWrapper<T>
{
    public ResponseHttpWrapper(T response, bool error, HttpResponseMessage httpResponseMessage)
    {
        Response = response;
        Error = error;
        HttpResponseMessage = httpResponseMessage;
    }

    public T Response { get; set; }
    public bool Error { get; set; }
    public HttpResponseMessage HttpResponseMessage { get; set; }
}
