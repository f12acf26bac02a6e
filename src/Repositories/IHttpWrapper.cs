/*
 * Typed GET calls whose outcome, failed or not, comes back wrapped together with the raw response.
 */
namespace SharedUI.Repositories;

public interface IHttpWrapper
{
    Task<ResponseHttpWrapper<T>> Get<T>(string url);
}
