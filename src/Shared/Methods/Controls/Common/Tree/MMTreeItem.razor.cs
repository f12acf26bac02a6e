/*
 * Renders one node of a checkbox tree and renders its valid children as nested MMTreeItem
 * components, which loads the tree lazily. A click or Enter on the toggle flips the collapse state
 * and calls OnOpen, which flips IsOpen. On opening, OnOpen fetches the children from the server
 * and rebuilds TreeNode.Nodes, marking each child ticked when its key is in Ticked. Ticking the
 * box sets IsSelected, opens the node if it is closed, copies the tick down to every descendant
 * and raises OnChange. The TreeNode objects are changed in place, so the parent and child items
 * share them.
 */
using Blazored.LocalStorage;
using Brabenia.Domain.Entities.Tree;
using Brabenia.WebUI.Shared.Method.Tree;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using TreeNode = Brabenia.WebUI.Shared.Method.Tree.TreeNode;
using Metis.Domain.Enums;

namespace SharedUI.Shared.Methods.Controls.Common.Tree
{
    public class MMTreeItem : ComponentBase
    {
        /// <summary>
        /// Starts true, so a small loader shows inside the child list until the first open
        /// finishes.
        /// </summary>
        private bool IsLoading = true;
        /// <summary>
        /// Flipped only by OnOpen. IsCollapsed is flipped by the toggle and cleared by ticking, so
        /// the two flags are kept in step by the callers.
        /// </summary>
        private bool IsOpen = false;
        private bool IsCollapsed = true;
        private bool IsModeReadOnly = false;
        private string OpenInModeReadOnly = "";

        /// <summary>
        /// Created in OnInitialized from the injected repository; used to fetch children.
        /// </summary>
        private TreeNodeValueManager _treeNodeValueManager;

        [Inject]
        private MMAppState State { get; set; } = null;

        [Inject]
        private ILocalStorageService LocalStorage { get; set; } = null;

        [Inject]
        private IHttpWrapper Repository { get; set; } = null;

        [Inject]
        private IJSRuntime JsRuntime { get; set; } = null;

        [Parameter]
        public TreeNode TreeNode { get; set; }

        [Parameter]
        public int Level { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public int MaxLevel { get; set; }

        [Parameter]
        public string ControlKey { get; set; }

        [Parameter]
        public EventCallback OnChange { get; set; }

        [Parameter]
        public MethodViewMode? ViewMode { get; set; }

        /// <summary>The ticked keys of the field: a loaded child shows its own tick.</summary>
        [Parameter]
        public List<string> Ticked { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // In read-only mode the child list takes a different id; the toggle targets whichever
            // it has.
            var itemsId = IsModeReadOnly ? TreeNode?.Key + "-subitems-readonly" : TreeNode?.Key + "-items";
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "id", TreeNode?.Key);
            builder.AddAttribute(2, "class", "node-tree-item");
            builder.AddAttribute(3, "role", "treeitem");
            builder.AddAttribute(4, "aria-expanded", "true");
            builder.AddAttribute(5, "aria-selected", "true");
            builder.AddAttribute(6, "style", "list-style-type: none;");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", "width:100%;");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "style", "display: flex; align-items: center;");

            // Expand / collapse toggle: a click shows or hides the child list as Enter does.
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsCollapsed = !IsCollapsed; return OnOpen(TreeNode); }));
            builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnOpenTreeNodes(e, TreeNode)));
            builder.AddAttribute(14, "tabindex", "0");
            builder.AddAttribute(15, "role", "button");
            builder.AddAttribute(16, "data-bs-toggle", "collapse");
            // Bootstrap targets the child list by this id, so it must match the id given to the ul
            // below.
            builder.AddAttribute(17, "data-bs-target", "#" + itemsId);
            builder.AddAttribute(18, "aria-expanded", "false");
            builder.AddAttribute(19, "aria-label", TreeNode.Description + " item");
            builder.AddAttribute(20, "aria-controls", itemsId);
            builder.AddMarkupContent(21, IsOpen
                ? "<i class=\"show-btn-tree fa-solid fa-caret-down fa-lg\"></i>"
                : "<i class=\"fa-solid fa-caret-down fa-rotate-270 fa-lg\"></i>");
            builder.CloseElement();

            // Check box
            builder.OpenElement(22, "span");
            builder.OpenElement(23, "input");
            builder.AddAttribute(24, "id", GetTreeNodeOid());
            builder.AddAttribute(25, "style", "cursor: pointer; margin: 10px; width: 35px; height: 35px;");
            builder.AddAttribute(26, "class", "mm-check-tree-item");
            builder.AddAttribute(27, "aria-label", TreeNode?.Description);
            builder.AddAttribute(28, "type", "checkbox");
            builder.AddAttribute(29, "tabindex", "0");
            if (IsModeReadOnly)
            {
                builder.AddAttribute(30, "disabled");
            }
            // The checked state is bound to TreeNode.IsSelected, and SetUpdatesAttributeName marks
            // onchange as updating "checked", in the same way that @bind works.
            builder.AddAttribute(31, "checked", BindConverter.FormatValue(TreeNode.IsSelected));
            builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) =>
            {
                TreeNode.IsSelected = value;
                OnSelected();
            }, TreeNode.IsSelected));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            // Description
            builder.OpenElement(33, "span");
            builder.OpenElement(34, "span");
            builder.AddContent(35, TreeNode?.Description);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Child nodes
            builder.OpenElement(36, "ul");
            builder.AddAttribute(37, "id", itemsId);
            // For example, a collapsed list gets "tree-items collapse" and an open one adds
            // "show", which Bootstrap needs to display it.
            builder.AddAttribute(38, "class", "tree-items collapse " + (IsCollapsed ? "" : " show ") + " " + OpenInModeReadOnly);
            builder.AddAttribute(39, "role", "group");
            builder.AddAttribute(40, "style", "margin-left: 30px; list-style-type: none;");

            if (IsLoading)
            {
                builder.OpenElement(41, "li");
                builder.OpenComponent<MMLoaderSmall>(42);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (TreeNode?.Nodes?.Count > 0)
            {
                foreach (TreeNode child in TreeNode?.Nodes)
                {
                    // Only children whose key parses to a positive integer are rendered.
                    if (IsValidItem(child))
                    {
                        builder.OpenComponent<MMTreeItem>(43);
                        // Passes this item's Level after its own increment in OnInitialized.
                        builder.AddAttribute(44, "Level", Level);
                        builder.AddAttribute(45, "MaxLevel", MaxLevel);
                        builder.AddAttribute(46, "TreeNode", child);
                        builder.AddAttribute(47, "Id", Id);
                        builder.AddAttribute(48, "ControlKey", ControlKey);
                        builder.AddAttribute(49, "ViewMode", ViewMode);
                        // Wraps the parent's callback, so a change deep in the tree reaches the
                        // same handler at the top.
                        builder.AddAttribute(50, "OnChange", EventCallback.Factory.Create(this, OnChange));
                        // Every level shares the one Ticked list.
                        builder.AddAttribute(51, "Ticked", Ticked);
                        builder.CloseComponent();
                    }
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Runs once per instance, adding one to the level given by the parent.
            Level++;
            _treeNodeValueManager = new TreeNodeValueManager(Repository);
            // Read-only mode is fixed at initialization; a later change of ViewMode does not
            // update it.
            IsModeReadOnly = ViewMode == MethodViewMode.ReadOnly;
            base.OnInitialized();
        }

        /// <summary>
        /// Builds the checkbox id from the description, with spaces turned into hyphens, and the
        /// key. For example, "Blue Sky" with key "12" gives "Blue-Sky-12", or
        /// "Blue-Sky-read-only-12" in read-only mode.
        /// </summary>
        private string GetTreeNodeOid()
        {
            var baseId = TreeNode?.Description?.Replace(" ", "-");

            if (IsModeReadOnly)
                baseId += "-read-only";
            return baseId + "-" + TreeNode?.Key;
        }
        private async void OnSelected()
        {
            // Ticking a closed node also opens it; freshly loaded children show their own tick
            // until the parent's tick is pushed down to them below.
            if (TreeNode.IsSelected && !IsOpen)
            {
                IsCollapsed = false;

                await OnOpen(TreeNode);
            }

            // The parent's tick is pushed down recursively once its children are loaded.
            SelectAll(TreeNode);

            OnChange.InvokeAsync();
        }

        /// <summary>
        /// Returns true only for a key that parses as an integer above zero: "12" passes, while
        /// "0", "-3" and "abc" fail.
        /// </summary>
        private bool IsValidItem(TreeNode node)
        {
            if (int.TryParse(node.Key, out var result))
            {
                if (result > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recurses through all descendants, giving each one the node's tick. Every Nodes list on
        /// the way must be non-null; loaded children get an empty list for this.
        /// </summary>
        private void SelectAll(TreeNode node)
        {
            foreach (var _node in node.Nodes)
            {
                _node.IsSelected = node.IsSelected;
                SelectAll(_node);
            }
        }

        /// <summary>
        /// Loading happens only when the node is opening. Closing keeps the loaded children, and a
        /// node with key "1" is never loaded. IsLoading is cleared and a render requested once any
        /// load is done.
        /// </summary>
        private async Task OnOpen(TreeNode treeNode)
        {
            IsOpen = !IsOpen;
            IsLoading = true;

            if (IsOpen)
            {
                if (treeNode.Key != "1")
                {
                    await OnLoadTreeItems(treeNode);
                }
            }
            IsLoading = false;
            this.StateHasChanged();
        }

        /// <summary>
        /// Only Enter and NumpadEnter act; other keys are ignored.
        /// </summary>
        public async Task OnOpenTreeNodes(KeyboardEventArgs e, TreeNode treeNode)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                try
                {
                    this.IsCollapsed = !IsCollapsed;
                    // Awaited, so the catch also sees failures of the load.
                    await this.OnOpen(treeNode);
                }
                catch (System.Exception ex)
                {
                    // A failed toggle or load is written to the console and not passed on.
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Fetches the children of a node using the current method, control key, parent key,
        /// context XPath and identity, and the parent's level as a string. It then adds each child
        /// with a level one deeper than the parent.
        /// </summary>
        private async Task OnLoadTreeItems(TreeNode treeParent)
        {
            if (treeParent.Nodes == null)
            {
                treeParent.Nodes = new List<TreeNode>();
            }

            // Children are rebuilt on every open, each with its tick in the field's ticked keys.
            treeParent?.Nodes?.Clear();

            if (_treeNodeValueManager == null)
                return;

            MTreeNodes nodes = await _treeNodeValueManager.GetTreeNodes(State.CurrentMethodOid, ControlKey, treeParent?.Key, State?.CurrentContext?.XPath, State?.CurrentContext?.Identity, (treeParent.Level).ToString());

            // A null response, or one without TreeNodes, leaves the node with no children.
            if (nodes == null)
                return;

            if (nodes.TreeNodes == null)
                return;

            if (treeParent.Nodes == null)
            {
                treeParent.Nodes = new List<TreeNode>();
            }

            foreach (var treeNode in nodes.TreeNodes)
            {
                treeParent.Nodes.Add(new TreeNode
                {
                    Description = treeNode.Text,
                    Key = treeNode.Id,
                    IsSelected = Ticked.Contains(treeNode.Id),
                    Nodes = new(),
                    Level = treeParent.Level + 1
                });
            }
        }
        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
           
        }
    }
}
