/*
 * Tree field component that turns the stored comma-separated value into ticked keys on init. It
 * fetches the root items through TreeNodeValueManager and marks each root ticked when its key is
 * in that list. Each root renders as an MMTreeItem that receives the ticked list and a change
 * callback. On any tick, TreeChanged walks the loaded items, rebuilds the ticked list and writes
 * it back to the control's value before notifying the form.
 */
using Brabenia.Domain.Entities.Tree;
using Metis.Domain.Common.Controls;
using Metis.Domain.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Shared.Methods.Controls.Common;
using SharedUI.Shared.Methods.Controls.Common.Tree;
using TreeNode = Brabenia.WebUI.Shared.Method.Tree.TreeNode;

namespace SharedUI.Shared.Methods.Controls
{
    /// <summary>
    /// The field of a tree control (Type "Tree"): loads the root items (the children of node "1")
    /// and renders one MMTreeItem for each; the ticked keys become the field's value.
    /// </summary>
    public class MMTreeControl : MMBaseControl
    {
        private TreeControl Control { get; set; }
        private List<TreeNode> RootItems { get; set; }
        /// <summary>The ticked keys of the field's value, loaded items or not.</summary>
        private List<string> Ticked { get; set; }
        public DotNetObjectReference<MMTreeControl> RefControl;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            Control = (TreeControl)BControl;
            // Example: "a, b,,c" gives [a, b, c], and a null or empty value gives an empty list.
            Ticked = (Control.ValueString ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            // Parent "1" at level "0" asks for the roots; a failed call returns null, which leaves
            // the field with no items.
            MTreeNodes roots = await new TreeNodeValueManager(Repository).GetTreeNodes(Control.MethodOid, Control.Key, "1", State.CurrentContext?.XPath, State.CurrentContext?.Identity, "0");
            // Roots start at level 1 with empty child lists.
            RootItems = (roots?.TreeNodes ?? new()).Select(n => new TreeNode { Key = n.Id, Description = n.Text, IsSelected = Ticked.Contains(n.Id), Nodes = new(), Level = 1 }).ToList();
            Control.Loaded = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                // Registers the reference typed to this class, which Dispose releases after the
                // base cleanup.
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await base.OnAfterRenderAsync(firstRender);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            RefControl?.Dispose();
        }

        /// <summary>A tick anywhere in the tree: the value becomes the keys of every ticked item, and the ticked keys of items not loaded.</summary>
        private void TreeChanged()
        {
            var keys = new List<string>();
            var loaded = new List<string>();
            void Collect(IEnumerable<TreeNode> nodes)
            {
                foreach (var node in nodes ?? Enumerable.Empty<TreeNode>())
                {
                    loaded.Add(node.Key);
                    if (node.IsSelected)
                        keys.Add(node.Key);
                    Collect(node.Nodes);
                }
            }
            Collect(RootItems);
            // Loaded items decide their own state, and keys of items never loaded are kept from
            // before. Example: with Ticked [a, x] and loaded items a and b where only b is ticked,
            // the result is [b, x]. Except also drops duplicate keys.
            Ticked = keys.Concat(Ticked.Except(loaded)).ToList();
            // Written with bare commas, which the split in OnInitializedAsync reads back.
            Control.ValueString = string.Join(",", Ticked);
            ControlChange();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            // Until OnInitializedAsync has loaded the roots, only a loading placeholder is shown.
            if (Control is null || RootItems is null)
            {
                builder.OpenComponent<MMControlLoading>(0);
                builder.CloseComponent();
                return;
            }
            builder.OpenComponent<MMControlContainer>(1);
            builder.AddAttribute(2, "InputControl", (InputControlBase)Control);
            builder.AddAttribute(3, "IsLoading", Control.IsLoading);
            builder.AddAttribute(4, "MethodControl", (RenderFragment)(b =>
            {
                b.OpenElement(5, "ul");
                b.AddAttribute(6, "id", Control.ClientId);
                b.AddAttribute(7, "role", "tree");
                b.AddAttribute(8, "class", "mm-tree");
                b.AddAttribute(9, "style", "list-style-type: none; padding-left: 0;");
                foreach (var item in RootItems)
                {
                    b.OpenComponent<MMTreeItem>(10);
                    // Keyed by the view mode too: an item reads it only when it is created.
                    b.SetKey((item, Control.ViewMode));
                    b.AddAttribute(11, "TreeNode", item);
                    b.AddAttribute(12, "Level", 0);
                    b.AddAttribute(13, "MaxLevel", Control.MaxLevel);
                    b.AddAttribute(14, "Id", Control.ClientId);
                    b.AddAttribute(15, "ControlKey", Control.Key);
                    b.AddAttribute(16, "ViewMode", (MethodViewMode?)Control.ViewMode);
                    b.AddAttribute(17, "OnChange", EventCallback.Factory.Create(this, TreeChanged));
                    // TreeChanged swaps in a new list, so the next render hands every item the
                    // updated keys.
                    b.AddAttribute(18, "Ticked", Ticked);
                    b.CloseComponent();
                }
                b.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
