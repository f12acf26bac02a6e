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
    /// <summary>
    /// Loads the views configured for the current section and context, and renders the matching
    /// view. Rendering is gated by the shared State flag.
    /// </summary>
    public class MMViewsContainer : ComponentBase, IDisposable
    {
        [Parameter]
        public MNodeDto Node { get; set; } = new();

        private ViewsVm Model { get; set; } = new();
        private ViewVm? View = null;
        [Inject]
        private HttpClient Http { get; set; } = null;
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

        [Parameter]
        public string ViewKey { get; set; }

        protected override void OnInitialized()
        {
            // Rendering is gated on this shared flag through ShouldRender, so it is set before the
            // first render. Any other component that clears it also stops this container from
            // re-rendering.
            State.RenderViewsContainer = true;
            ShowLoader = true;
        }

        protected override async Task OnInitializedAsync()
        {
            // Re-renders whenever the shared state raises ChangeState; Dispose removes the handler
            // so a disposed instance is no longer called.
            State.ChangeState += StateHasChanged;
            View = null;

            await LoadViews();
        }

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

                ResponseHttpWrapper<ViewsVm>? result = await Repository.Get<ViewsVm>(url);

                if (result != null)
                {
                    if (result.Error == false)
                    {
                        Model = result.Response;
                        if (Model != null && Model.Views.Count > 0)
                        {
                            // View selection: an exact DisplayKey match wins; otherwise, or when
                            // no ViewKey is given, the last view in the list is used. If the list
                            // is empty, View stays null and BrowseView is rendered.
                            if (ViewKey != null && ViewKey.Length > 0)
                            {
                                // Equals is case-sensitive and is called on DisplayKey, so a view
                                // with a null DisplayKey would throw and end up in the general
                                // catch.
                                if (Model?.Views.Exists(v => v.DisplayKey.Equals(ViewKey)) ?? false)
                                {
                                    View = Model?.Views.Find(v => v.DisplayKey.Equals(ViewKey));
                                }
                                else
                                {
                                    View = Model?.Views.Last();
                                }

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
                ex.Redirect();
            }
            catch (Exception ex)
            {
                // Other failures are only logged to the console; execution still falls through and
                // clears the loader, so BrowseView is shown.
                Console.WriteLine($"M_ERROR: {ex.Message}");
            }

            // Runs on success, error and failed lookups alike, so the loader never stays on screen
            // after LoadViews.
            ShowLoader = false;
            StateHasChanged();
        }

        public async Task CopyXmlConfig()
        {
            // Nothing is copied and no toast is shown while no view is selected.
            if (View != null)
            {
                await JS.InvokeVoidAsync("generics.copyClipboard", View.XmlConfig);
                ToastService.ShowInfo("XML config copied");
            }           
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing at all renders while the node is missing or its Oid is not positive.
            if (Node != null && Node.Oid > 0)
            {
                if (!ShowLoader)
                {
                    if (View != null)
                    {
                        __builder.OpenComponent<DebugWidget>(0);
                        __builder.AddAttribute(1, "Body", (RenderFragment)(__builder2 =>
                        {
                            __builder2.OpenElement(2, "p");
                            __builder2.AddAttribute(3, "b-6vgtexv7xt");
                            __builder2.AddMarkupContent(4, "<strong b-6vgtexv7xt>ViewOid:</strong> ");
                            __builder2.AddContent(5, View.Oid);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(6, "\r\n                    ");
                            __builder2.OpenElement(7, "p");
                            __builder2.AddAttribute(8, "b-6vgtexv7xt");
                            __builder2.AddMarkupContent(9, "<strong b-6vgtexv7xt>DisplayKey:</strong> ");
                            __builder2.AddContent(10, View.DisplayKey);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(11, "\r\n                    ");
                            __builder2.OpenElement(12, "p");
                            __builder2.AddAttribute(13, "b-6vgtexv7xt");
                            __builder2.AddMarkupContent(14, "<strong b-6vgtexv7xt>Acid:</strong> ");
                            __builder2.AddContent(15, View.Acid);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(16, "\r\n                    ");
                            __builder2.OpenElement(17, "p");
                            __builder2.AddAttribute(18, "b-6vgtexv7xt");
                            __builder2.AddMarkupContent(19, "<strong b-6vgtexv7xt>Editable:</strong> ");
                            __builder2.AddContent(20, View.Editable);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(21, "\r\n                    ");
                            __builder2.OpenElement(22, "p");
                            __builder2.AddAttribute(23, "b-6vgtexv7xt");
                            __builder2.AddMarkupContent(24, "<strong b-6vgtexv7xt>Sequence:</strong> ");
                            __builder2.AddContent(25, View.Sequence);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(26, "\r\n                    ");
                            __builder2.OpenElement(27, "p");
                            __builder2.AddAttribute(28, "b-6vgtexv7xt");
                            __builder2.AddMarkupContent(29, "<strong b-6vgtexv7xt>Name:</strong> ");
                            __builder2.AddContent(30, View.Name);
                            __builder2.CloseElement();
                        }));
                        __builder.AddAttribute(31, "Actions", (RenderFragment)(__builder2 =>
                        {
                            // The copy action is offered only when the configuration passes
                            // IsUseful.
                            if (View.XmlConfig.IsUseful())
                            {
                                __builder2.OpenElement(32, "li");
                                __builder2.AddAttribute(33, "b-6vgtexv7xt");
                                __builder2.OpenElement(34, "a");
                                __builder2.AddAttribute(35, "class", "dropdown-item");
                                __builder2.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyXmlConfig));
                                __builder2.AddAttribute(37, "b-6vgtexv7xt");
                                __builder2.AddContent(38, "Copy XML config");
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                            }
                        }));
                        __builder.CloseComponent();
                    }
                    if (View != null)
                    {
                        __builder.OpenComponent<ManageView>(39);
                        __builder.AddAttribute(40, "Node", Node);
                        __builder.AddAttribute(41, "View", View);
                        __builder.CloseComponent();
                    }
                    else
                    {
                        __builder.OpenComponent<BrowseView>(42);
                        __builder.AddAttribute(43, "Node", Node);
                        __builder.CloseComponent();
                    }
                }
                else
                {
                    __builder.OpenComponent<MMLoaderGeneric>(44);
                    __builder.CloseComponent();
                }
            }
        }

        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }
    }
}
