using System.Web;
using Metis.Domain.Common.Controls;
using Metis.Domain.Grid;
using SharedUI.Repositories;

namespace SharedUI.Shared.Methods.Controls.Common;

/// <summary>Reads a field's value for the context from the API.</summary>
public class MControlValueManager
{
    private readonly IHttpWrapper repository;

    public MControlValueManager(IHttpWrapper repository) { this.repository = repository; }

    /// <summary>The field's value; filter is the value of the field it observes. Null on failure.</summary>
    public async Task<MControlValue> GetControlValue(int methodOid, int controlOid, string filter, string contextXPath, string contextIdentity)
    {
        var url = $"api/controlvalue?methodOid={methodOid}&controlOid={controlOid}&filter={HttpUtility.UrlEncode(filter ?? "")}" +
                  $"&contextXpath={HttpUtility.UrlEncode(contextXPath ?? "")}&contextIdentity={HttpUtility.UrlEncode(contextIdentity ?? "")}";
        var response = await repository.Get<MControlValue>(url);
        return response.Error ? null : response.Response;
    }

    /// <summary>The rows of a grid field for the context. Null on failure.</summary>
    public async Task<MetisGridVm> GetGridControlValue(int methodOid, int controlOid, string contextIdentity)
    {
        var url = $"api/controlvalue/grid?methodOid={methodOid}&controlOid={controlOid}&contextIdentity={HttpUtility.UrlEncode(contextIdentity ?? "")}";
        var response = await repository.Get<MetisGridVm>(url);
        return response.Error ? null : response.Response;
    }
}
