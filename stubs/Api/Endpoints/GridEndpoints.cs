// Stand-in for the back end's grid and tree services: the rows of a node's multiple (grid) field
// with their columns, catalogues and actions; saving, adding, moving and deleting rows; and the
// children of a tree field's node.
using System.Globalization;
using Brabenia.Domain.Entities.Tree;
using Metis.Domain.Common.Definitions;
using Metis.Domain.Grid;

namespace Api;

/// <summary>A grid field of the "grids" seed section: its columns and actions; its rows are nodes of RowType.</summary>
public class GridDefinition
{
    public int MethodOid { get; set; }
    public int ControlOid { get; set; }
    public string RowType { get; set; } = "";
    public bool IsOnlineEdit { get; set; }
    /// <summary>The method that shows each row (a grid of kind "Method").</summary>
    public string? RowDisplayKey { get; set; }
    public List<GridColumnDefinition> Columns { get; set; } = new();
    public List<ActionButton> GlobalActions { get; set; } = new();
    public List<ActionButton> RowActions { get; set; } = new();
}

public class GridColumnDefinition
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>A DataType name.</summary>
    public string DataType { get; set; } = "String";
    public bool Required { get; set; }
    public string? MinValue { get; set; }
    public string? MaxValue { get; set; }
    public string? MaxLength { get; set; }
    /// <summary>The key of a catalogue in the "catalogs" section: the cell is a drop-down.</summary>
    public string? Catalog { get; set; }
}

/// <summary>A node of a tree field (section "treeNodes"): its parent's key ("1" for the root items).</summary>
public class TreeNodeDefinition
{
    public string ControlKey { get; set; } = "";
    public string Id { get; set; } = "";
    public string Parent { get; set; } = "";
    public string Text { get; set; } = "";
}

public static class GridEndpoints
{
    // The row nodes keep the grid they belong to in these attributes.
    public const string ParentAttribute = "gridParent";
    public const string ControlAttribute = "gridControl";
    public const string OrderAttribute = "gridOrder";

    public static void MapGrid(this WebApplication app)
    {
        app.MapGet("api/controlvalue/grid", (int methodOid, int controlOid, string? contextIdentity, Store store, NodeStore nodes) =>
        {
            var grid = Definition(store, controlOid);
            if (grid == null)
                return Results.Ok<MetisGridVm?>(null);
            lock (store.Sync)
            {
                Adopt(nodes, grid, contextIdentity ?? "");
                return Results.Ok<MetisGridVm?>(BuildGrid(store, nodes, grid, contextIdentity ?? ""));
            }
        });

        app.MapPost("api/grid/rows", (int methodOid, int controlOid, string? contextIdentity, MetisRowDto row, Store store, NodeStore nodes) =>
        {
            var grid = Definition(store, controlOid);
            if (grid == null)
                return Results.NotFound();
            var context = contextIdentity ?? "";
            var messages = Check(store, grid, row);
            if (messages.Count > 0)
                return Results.Ok(messages);
            lock (store.Sync)
            {
                var node = row.Oid > 0 ? RowsOf(nodes, grid, context).FirstOrDefault(n => n.Oid == row.Oid) : null;
                if (node == null && row.Oid > 0)
                    return Results.NotFound();
                if (node == null)
                {
                    var order = RowsOf(nodes, grid, context).Select(Order).DefaultIfEmpty(0).Max() + 1;
                    node = nodes.Add(new Node
                    {
                        TypeKey = grid.RowType,
                        TypeName = grid.RowType,
                        Attributes = new()
                        {
                            [ParentAttribute] = context,
                            [ControlAttribute] = grid.ControlOid.ToString(CultureInfo.InvariantCulture),
                            [OrderAttribute] = order.ToString(CultureInfo.InvariantCulture)
                        }
                    });
                }
                foreach (var column in grid.Columns)
                {
                    var cell = row.Attributes.FirstOrDefault(a => a.Key == column.Key);
                    if (cell != null)
                        node.Attributes[column.Key] = Convert.ToString(cell.Value, CultureInfo.InvariantCulture) ?? "";
                }
                node.Name = node.Attributes.GetValueOrDefault(grid.Columns.FirstOrDefault()?.Key ?? "") ?? "";
                node.Modified = DateTime.UtcNow;
                nodes.RecordAttributeChanges(node, app.Configuration.UserName(), node.Modified);
            }
            return Results.Ok(messages);
        });

        app.MapPost("api/grid/rows/delete", (int methodOid, int controlOid, string? contextIdentity, int rowOid, Store store, NodeStore nodes) =>
        {
            var grid = Definition(store, controlOid);
            lock (store.Sync)
            {
                var node = grid == null ? null : RowsOf(nodes, grid, contextIdentity ?? "").FirstOrDefault(n => n.Oid == rowOid);
                if (node == null)
                    return Results.NotFound();
                nodes.Nodes.Remove(node);
            }
            return Results.Ok();
        });

        app.MapPost("api/grid/rows/move", (int methodOid, int controlOid, string? contextIdentity, int rowOid, string direction, Store store, NodeStore nodes) =>
        {
            var grid = Definition(store, controlOid);
            lock (store.Sync)
            {
                var rows = grid == null ? new List<Node>() : RowsOf(nodes, grid, contextIdentity ?? "").ToList();
                var index = rows.FindIndex(n => n.Oid == rowOid);
                if (index < 0)
                    return Results.NotFound();
                var other = direction.Equals("up", StringComparison.OrdinalIgnoreCase) ? index - 1 : index + 1;
                if (other < 0 || other >= rows.Count)
                    return Results.Ok();
                // Renumber in the current order, then swap the two rows' places.
                for (int i = 0; i < rows.Count; i++)
                    rows[i].Attributes[OrderAttribute] = (i + 1).ToString(CultureInfo.InvariantCulture);
                (rows[index].Attributes[OrderAttribute], rows[other].Attributes[OrderAttribute]) = (rows[other].Attributes[OrderAttribute], rows[index].Attributes[OrderAttribute]);
            }
            return Results.Ok();
        });

        app.MapGet("api/treenodes", (string? controlKey, string? parentKey, Store store) =>
        {
            var children = store.Get<List<TreeNodeDefinition>>("treeNodes")
                .Where(t => string.Equals(t.ControlKey, controlKey, StringComparison.OrdinalIgnoreCase) && t.Parent == (parentKey ?? ""))
                .Select(t => new TreeNode { Id = t.Id, Text = t.Text })
                .ToList();
            return Results.Ok(new MTreeNodes { TreeNodes = children });
        });
    }

    private static GridDefinition? Definition(Store store, int controlOid) => store.Get<List<GridDefinition>>("grids").FirstOrDefault(g => g.ControlOid == controlOid);

    private static int Order(Node node) => int.TryParse(node.Attributes.GetValueOrDefault(OrderAttribute), out var order) ? order : 0;

    /// <summary>The row nodes of a grid field of one context node, in their order.</summary>
    public static IEnumerable<Node> RowsOf(NodeStore nodes, GridDefinition grid, string contextIdentity) => nodes.Nodes
        .Where(n => n.TypeKey == grid.RowType
            && n.Attributes.GetValueOrDefault(ControlAttribute) == grid.ControlOid.ToString(CultureInfo.InvariantCulture)
            && string.Equals(n.Attributes.GetValueOrDefault(ParentAttribute), contextIdentity, StringComparison.OrdinalIgnoreCase))
        .OrderBy(Order).ThenBy(n => n.Oid)
        .ToList();

    /// <summary>The identity a global action's method gives the row node its save creates.</summary>
    private static string NewRowIdentity(GridDefinition grid, string contextIdentity) => $"{contextIdentity}/{grid.RowType}-NEW";

    /// <summary>A node saved under the new-row identity becomes the context's last row, with an identity of its own.</summary>
    private static void Adopt(NodeStore nodes, GridDefinition grid, string contextIdentity)
    {
        var identity = NewRowIdentity(grid, contextIdentity);
        foreach (var node in nodes.Nodes.Where(n => string.Equals(n.Identity, identity, StringComparison.OrdinalIgnoreCase)).ToList())
        {
            var order = RowsOf(nodes, grid, contextIdentity).Select(Order).DefaultIfEmpty(0).Max() + 1;
            node.Identity = $"{grid.RowType}-{node.Oid}";
            node.Attributes[ParentAttribute] = contextIdentity;
            node.Attributes[ControlAttribute] = grid.ControlOid.ToString(CultureInfo.InvariantCulture);
            node.Attributes[OrderAttribute] = order.ToString(CultureInfo.InvariantCulture);
        }
    }

    private static List<CatItem>? Catalog(Store store, string? key) =>
        key == null ? null : store.Get<Dictionary<string, List<CatItem>>>("catalogs").GetValueOrDefault(key) ?? new();

    private static MetisGridVm BuildGrid(Store store, NodeStore nodes, GridDefinition grid, string contextIdentity)
    {
        return new MetisGridVm
        {
            IsOnlineEdit = grid.IsOnlineEdit,
            Columns = grid.Columns.Select(c => new MetisColumn
            {
                Key = c.Key,
                KeyAlias = c.Key,
                Name = c.Name,
                DataType = Enum.Parse<DataType>(c.DataType, true),
                Required = c.Required,
                MinValue = c.MinValue,
                MaxValue = c.MaxValue,
                MaxLength = c.MaxLength,
                Catalog = Catalog(store, c.Catalog)
            }).ToList(),
            Rows = RowsOf(nodes, grid, contextIdentity).Select(n => new MetisRowDto
            {
                Oid = n.Oid,
                Identity = n.Identity,
                DisplayKey = grid.RowDisplayKey,
                Attributes = grid.Columns.Select(c => new CeldValue { Key = c.Key, Value = n.Attributes.GetValueOrDefault(c.Key) }).ToList()
            }).ToList(),
            // A global action opens its method for a new row node of this context node.
            GlobalActions = grid.GlobalActions.Select(a => new ActionButton
            {
                Key = a.Key,
                Name = a.Name,
                Icon = a.Icon,
                DisplayKey = a.DisplayKey,
                Identity = a.DisplayKey == null ? null : NewRowIdentity(grid, contextIdentity),
                XPath = a.DisplayKey == null ? null : $"{grid.RowType}"
            }).ToList(),
            RowActions = grid.RowActions.Select(a => new ActionButton { Key = a.Key, Name = a.Name, Icon = a.Icon, DisplayKey = a.DisplayKey }).ToList()
        };
    }

    /// <summary>The checks of the row's cells: required, catalogue and lengths.</summary>
    private static List<string> Check(Store store, GridDefinition grid, MetisRowDto row)
    {
        var messages = new List<string>();
        foreach (var column in grid.Columns)
        {
            var text = Convert.ToString(row.Attributes?.FirstOrDefault(a => a.Key == column.Key)?.Value, CultureInfo.InvariantCulture)?.Trim() ?? "";
            if (text == "")
            {
                if (column.Required)
                    messages.Add($"{column.Name}: Required Field");
                continue;
            }
            if (Catalog(store, column.Catalog) is { } catalog && !catalog.Any(c => string.Equals(c.Value, text, StringComparison.OrdinalIgnoreCase)))
                messages.Add($"{column.Name}: \"{text}\" is not in the list.");
            if (int.TryParse(column.MaxLength, out var max) && text.Length > max)
                messages.Add($"{column.Name}: This field cannot be longer than {max} characters.");
        }
        return messages;
    }
}
