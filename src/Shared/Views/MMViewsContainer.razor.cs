/*
 * Loads the configured views for the current section from the API, picks one by ViewKey or falls
 * back to the last, and renders either a debug panel plus ManageView for that view or a BrowseView
 * when no view was picked. OnInitialized turns rendering and the loader on. OnInitializedAsync
 * subscribes to the shared MMAppState change event and runs LoadViews, which ends by clearing the
 * loader and asking for a render. Rendering is gated by the shared RenderViewsContainer flag, so
 * any holder of that state can pause this component's updates. Dispose removes the event
 * subscription added during initialization.
 */
using Blazored.Toast.Services;
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.Nodes;
using Metis.WebUI.Shared.Views;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Repositories;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Shared.Views
{
    public class MMViewsContainer : ComponentBase, IDisposable
    {
        /// <summary>
        /// Nothing renders unless this node is non-null and has an Oid above zero.
        /// </summary>
        [Parameter]
        public MNodeDto Node { get; set; } = new();

        /// <summary>
        /// Holds the last successful response from LoadViews; a failed request leaves the previous
        /// value in place.
        /// </summary>
        private ViewsVm Model { get; set; } = new();
        /// <summary>
        /// The view picked from Model.Views; null makes BuildRenderTree show BrowseView instead of
        /// ManageView.
        /// </summary>
        private ViewVm? View = null;
        [Inject]
        private HttpClient Http { get; set; } = null;
        /// <summary>
        /// Stays true until LoadViews finishes, whatever its outcome, so the loader is replaced
        /// even after an error.
        /// </summary>
        private bool ShowLoader = true;
        [Inject]
        private IToastService ToastService { get; set; } = null!;
        [Inject]
        private IHttpWrapper Repository { get; set; } = null!;
        [Inject]
        private MMAppState State { get; set; } = null!;
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null!;

        [Inject]
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// DisplayKey of the view to preselect; it is compared case-sensitively, and a null or
        /// empty key selects the last view.
        /// </summary>
        [Parameter]
        public string ViewKey { get; set; }

        protected override void OnInitialized()
        {
            // Set before the first render so ShouldRender lets this component draw; because the
            // flag lives in shared state, any holder of that state can change it.
            State.RenderViewsContainer = true;
            ShowLoader = true;
        }

        protected override async Task OnInitializedAsync()
        {
            // Any ChangeState raised on the shared state re-renders this component. Dispose
            // removes this handler; without that, the state object would keep calling a disposed
            // component.
            State.ChangeState += StateHasChanged;
            View = null;

            await LoadViews();
        }

        /// <summary>
        /// While the shared flag is false this blocks every render, including the StateHasChanged
        /// calls from LoadViews and ChangeState.
        /// </summary>
        protected override bool ShouldRender()
        {
            return State.RenderViewsContainer;
        }

        private async Task LoadViews()
        {
            try
            {
                // A null CurrentContext inserts empty strings for section and xpathContext, and
                // the request is still sent. Both are escaped, so '&', '#' or '+' stay in the value.
                string url = "api/views/views?section=" + Uri.EscapeDataString(State.CurrentContext?.SectionKey ?? "") + "&region=BROWSE&xpathContext=" +
                    Uri.EscapeDataString(State.CurrentContext?.XPath ?? "");

                // A null wrapper, or one with Error set, leaves View null, and BrowseView is
                // rendered later.
                ResponseHttpWrapper<ViewsVm>? result = await Repository.Get<ViewsVm>(url);

                if (result != null)
                {
                    if (result.Error == false)
                    {
                        Model = result.Response;
                        if (Model != null && Model.Views.Count > 0)
                        {
                            if (ViewKey != null && ViewKey.Length > 0)
                            {
                                // Worked case: with views [A, B, C], ViewKey "B" selects B, while
                                // ViewKey "X" falls to the else branch and selects C, the last
                                // entry.
                                if (Model?.Views.Exists(v => v.DisplayKey.Equals(ViewKey)) ?? false)
                                {
                                    View = Model?.Views.Find(v => v.DisplayKey.Equals(ViewKey));
                                }
                                else
                                {
                                    View = Model?.Views.Last();
                                }

                                // Makes sure View is non-null whenever the list has entries.
                                if (View == null)
                                {
                                    View = Model?.Views.Last();
                                }
                            }
                            else
                            {
                                View = Model?.Views.Last();
                            }
                        }
                    }
                }
            }
            catch (AccessTokenNotAvailableException ex)
            {
                // Navigates to the redirect carried by the exception; execution still continues
                // below and clears the loader.
                ex.Redirect();
            }
            catch (Exception ex)
            {
                // Any other failure is only written to the console; View keeps its value and the
                // loader is still cleared below.
                Console.WriteLine($"M_ERROR: {ex.Message}");
            }

            ShowLoader = false;
            // Needed because initialization has already rendered the loader before this point;
            // this render swaps in the picked content, subject to ShouldRender.
            StateHasChanged();
        }

        public async Task CopyXmlConfig()
        {
            if (View != null)
            {
                // Calls a page-level JavaScript function to put the view's XML on the clipboard;
                // the toast shows only after that call returns.
                await JS.InvokeVoidAsync("generics.copyClipboard", View.XmlConfig);
                ToastService.ShowInfo("XML config copied");
            }           
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null node, or one whose Oid is zero or below, renders nothing at all, not even the
            // loader.
            if (Node != null && Node.Oid > 0)
            {
                if (!ShowLoader)
                {
                    if (View != null)
                    {
                        // DebugWidget gets two fragments: Body lists the view's identifying fields
                        // and Actions holds the copy entry. The fixed sequence numbers let
                        // Blazor's diff match elements between renders, and the b- attributes
                        // scope the component's isolated CSS.
                        builder.OpenComponent<DebugWidget>(0);
                        builder.AddAttribute(1, "Body", (RenderFragment)(content =>
                        {
                            content.OpenElement(2, "p");
                            content.AddAttribute(3, "b-6vgtexv7xt");
                            content.AddMarkupContent(4, "<strong b-6vgtexv7xt>ViewOid:</strong> ");
                            content.AddContent(5, View.Oid);
                            content.CloseElement();
                            content.AddMarkupContent(6, "\r\n                    ");
                            content.OpenElement(7, "p");
                            content.AddAttribute(8, "b-6vgtexv7xt");
                            content.AddMarkupContent(9, "<strong b-6vgtexv7xt>DisplayKey:</strong> ");
                            content.AddContent(10, View.DisplayKey);
                            content.CloseElement();
                            content.AddMarkupContent(11, "\r\n                    ");
                            content.OpenElement(12, "p");
                            content.AddAttribute(13, "b-6vgtexv7xt");
                            content.AddMarkupContent(14, "<strong b-6vgtexv7xt>Acid:</strong> ");
                            content.AddContent(15, View.Acid);
                            content.CloseElement();
                            content.AddMarkupContent(16, "\r\n                    ");
                            content.OpenElement(17, "p");
                            content.AddAttribute(18, "b-6vgtexv7xt");
                            content.AddMarkupContent(19, "<strong b-6vgtexv7xt>Editable:</strong> ");
                            content.AddContent(20, View.Editable);
                            content.CloseElement();
                            content.AddMarkupContent(21, "\r\n                    ");
                            content.OpenElement(22, "p");
                            content.AddAttribute(23, "b-6vgtexv7xt");
                            content.AddMarkupContent(24, "<strong b-6vgtexv7xt>Sequence:</strong> ");
                            content.AddContent(25, View.Sequence);
                            content.CloseElement();
                            content.AddMarkupContent(26, "\r\n                    ");
                            content.OpenElement(27, "p");
                            content.AddAttribute(28, "b-6vgtexv7xt");
                            content.AddMarkupContent(29, "<strong b-6vgtexv7xt>Name:</strong> ");
                            content.AddContent(30, View.Name);
                            content.CloseElement();
                        }));
                        builder.AddAttribute(31, "Actions", (RenderFragment)(content =>
                        {
                            // The copy menu item appears only when XmlConfig passes IsUseful;
                            // otherwise Actions renders empty.
                            if (View.XmlConfig.IsUseful())
                            {
                                content.OpenElement(32, "li");
                                content.AddAttribute(33, "b-6vgtexv7xt");
                                content.OpenElement(34, "a");
                                content.AddAttribute(35, "class", "dropdown-item");
                                // Binds the click to CopyXmlConfig with this component as
                                // receiver, so this component re-renders once the handler
                                // completes.
                                content.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyXmlConfig));
                                content.AddAttribute(37, "b-6vgtexv7xt");
                                content.AddContent(38, "Copy XML config");
                                content.CloseElement();
                                content.CloseElement();
                            }
                        }));
                        builder.CloseComponent();
                    }
                    // A picked view gets ManageView; without one, for example after an empty list
                    // or a failed request, the node is shown through BrowseView.
                    if (View != null)
                    {
                        builder.OpenComponent<ManageView>(39);
                        builder.AddAttribute(40, "Node", Node);
                        builder.AddAttribute(41, "View", View);
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenComponent<BrowseView>(42);
                        builder.AddAttribute(43, "Node", Node);
                        builder.CloseComponent();
                    }
                }
                else
                {
                    builder.OpenComponent<MMLoaderGeneric>(44);
                    builder.CloseComponent();
                }
            }
        }

        public void Dispose()
        {
            // Pairs with the subscription made in OnInitializedAsync.
            State.ChangeState -= StateHasChanged;
        }
    }
}
