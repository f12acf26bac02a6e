// Stand-in for the back end's node tables: the database items, their types and their attribute values.
namespace Api;

public class NodeType
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string Section { get; set; } = "";
}

public class Node
{
    public int Oid { get; set; }
    public string Identity { get; set; } = "";
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string TypeKey { get; set; } = "";
    public string TypeName { get; set; } = "";
    public string ProcessKey { get; set; } = "";
    public string ProcessName { get; set; } = "";
    public string StepKey { get; set; } = "";
    public string StepName { get; set; } = "";
    public int QueueOid { get; set; }
    public string Owner { get; set; } = "";
    public string Sender { get; set; } = "";
    public DateTime Modified { get; set; }
    public Dictionary<string, string> Attributes { get; set; } = new();
}

/// <summary>The "nodes" and "nodeTypes" sections of the seed file.</summary>
public class NodeStore
{
    private readonly Store store;
    private int lastOid;

    public NodeStore(Store store) { this.store = store; }

    public List<Node> Nodes => store.Get<List<Node>>("nodes");
    public List<NodeType> Types => store.Get<List<NodeType>>("nodeTypes");

    public Node? Find(int oid) => Nodes.FirstOrDefault(n => n.Oid == oid);

    public Node? FindByIdentity(string identity) => Nodes.FirstOrDefault(n => string.Equals(n.Identity, identity, StringComparison.OrdinalIgnoreCase));

    public Node Add(Node node)
    {
        lock (store.Sync)
        {
            // An oid is never given twice, not even after its node was deleted.
            node.Oid = lastOid = Math.Max(lastOid, Nodes.Select(n => n.Oid).DefaultIfEmpty(0).Max()) + 1;
            if (node.Identity == "")
                node.Identity = $"{node.TypeKey}-{node.Oid}";
            node.Modified = DateTime.UtcNow;
            Nodes.Add(node);
            return node;
        }
    }

    /// <summary>The "attributeHistory" section: every value the nodes' attributes have had.</summary>
    public List<AttributeChange> AttributeHistory => store.Get<List<AttributeChange>>("attributeHistory");

    /// <summary>Sets a node attribute; the change goes into the attribute history.</summary>
    public void SetAttribute(Node node, string name, string value, string user)
    {
        lock (store.Sync)
        {
            node.Attributes[name] = value;
            node.Modified = DateTime.UtcNow;
            RecordAttributeChanges(node, user, node.Modified);
        }
    }

    /// <summary>Adds a history row for each attribute of the node whose value differs from its last recorded value.</summary>
    public void RecordAttributeChanges(Node node, string user, DateTime when)
    {
        lock (store.Sync)
        {
            foreach (var (name, value) in node.Attributes)
            {
                var last = AttributeHistory.LastOrDefault(a => a.NodeOid == node.Oid && a.Name == name);
                if (last == null || last.Value != (value ?? ""))
                    AttributeHistory.Add(new AttributeChange { NodeOid = node.Oid, Name = name, Value = value ?? "", ModifiedBy = user, ModifiedOn = when });
            }
        }
    }
}
