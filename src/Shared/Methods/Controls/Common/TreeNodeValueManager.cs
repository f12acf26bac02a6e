using Brabenia.Domain.Entities.Tree;
using SharedUI.Repositories;

namespace SharedUI.Shared.Methods.Controls.Common;

/// <summary>Reads the children of a node of a tree field from the API.</summary>
public class TreeNodeValueManager
{
    private readonly IHttpWrapper _repository;

    public TreeNodeValueManager(IHttpWrapper repository)
    {
        _repository = repository;
    }

    /// <summary>The children of parentKey one level below level, or null when the call fails.</summary>
    public async Task<MTreeNodes> GetTreeNodes(int methodOid, string controlKey, string parentKey, string contextXPath, string contextIdentity, string level)
    {
        var url = $"api/treenodes?methodOid={methodOid}&controlKey={Uri.EscapeDataString(controlKey ?? "")}&parentKey={Uri.EscapeDataString(parentKey ?? "")}"
            + $"&contextXpath={Uri.EscapeDataString(contextXPath ?? "")}&contextIdentity={Uri.EscapeDataString(contextIdentity ?? "")}&level={level}";
        var response = await _repository.Get<MTreeNodes>(url);
        return response.Error ? null : response.Response;
    }
}
