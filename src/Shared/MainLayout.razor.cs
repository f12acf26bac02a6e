/*
 * Lays out the signed-in shell and drives the idle-session prompt. AuthorizeView shows loading
 * text while authorizing and the bare page body when not authorized. Otherwise the navbar,
 * sidebar, content area, options panel, footer and logoff modal render, plus the expired-session
 * modal while sessionIdleElspsed is true. OnInitializedAsync first loads system and user info into
 * the shared MMAppState, then subscribes to its change event and to the session worker. Refresh
 * pings the server, notify sets the flag and opens the modal by a scripted click, close clears it
 * and clicks the hidden close button, and end signs out. Clicks anywhere reset the worker's
 * checker.
 */
using Blazored.Toast;
using Blazored.Toast.Configuration;
using Blazor.AdminLte;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Shared.Authentication;
using SharedUI.Shared.BackToTop;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Common.Utilities.State;
using SharedUI.Shared.LeftSideMenu;
using SharedUI.Shared.Localization;
using SharedUI.Shared.Options;
using SharedUI.Shared.TopBar;
using SharedUI.Helpers;
using Metis.WebUI.Shared.Common;
using SharedUI.Repositories;
using Metis.WebUI.Shared.Workers;
using System.Net.Http;
using System.Timers;

namespace SharedUI.Shared
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class MainLayout: Microsoft.AspNetCore.Components.LayoutComponentBase, IDisposable
    {
        [Inject]
        ISessionWorker sessionWorker { get; set; } = null!;


        [Inject]
        HttpClient clientHttp { get; set; } = null!;

        [Inject]
        IHttpWrapper httpClient { get; set; } = null!;
        [Inject]
        IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;

        [Inject]
        MMAppState State { get; set; } = null!;

        [Inject]
        NavBarLeftInjectableMenu navBarLeftInjectableMenu { get; set; } = null!;

        [Inject]
        ILayoutManager layoutManager { get; set; } = null!;

        [Inject] IJSRuntime JS { get; set; } = null!;
        [Inject]
        NavigationManager NavigationManager { get; set; } = null!;

        bool sessionIdleElspsed = false;

        public GenericModal? StateModal { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            // The authentication state is ignored; the RenderAuthorized method is used directly as
            // the fragment.
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorized));
            builder.AddAttribute(2, "Authorizing", (RenderFragment)(authorizing =>
            {
                // Shown while the authentication state is still being resolved.
                authorizing.OpenComponent<MMLoadingText>(0);
                authorizing.AddAttribute(1, "Message", Localizer["Authorizing"].Value);
                authorizing.CloseComponent();
            }));
            // Without sign-in only Body renders, with none of the shell, so pages open to
            // anonymous users appear bare.
            builder.AddAttribute(3, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
            {
                notAuthorized.AddContent(0, Body);
            }));
            builder.CloseComponent();
        }

        private void RenderAuthorized(RenderTreeBuilder builder)
        {
            // Runs on every render of the authorized branch, not only the first.
            sessionWorker.StartChecking();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "appContainer");
            // Any click inside the shell counts as activity and resets the session checker through
            // ResetTimer.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetTimer));

            builder.OpenComponent<NavBar>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(navBar =>
            {
                navBar.OpenComponent<NavBarLeft>(0);
                navBar.CloseComponent();
                navBar.OpenComponent<MMNavBarSearch>(1);
                navBar.CloseComponent();
                navBar.OpenComponent<NavBarRight>(2);
                navBar.AddAttribute(3, "ChildContent", (RenderFragment)(navBarRight =>
                {
                    navBarRight.OpenComponent<MMFullScreen>(0);
                    navBarRight.CloseComponent();
                    navBarRight.OpenComponent<MMLoginInfo>(1);
                    navBarRight.CloseComponent();
                }));
                navBar.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SideBarContainer>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(sideBarContainer =>
            {
                sideBarContainer.OpenComponent<BrandingZone>(0);
                sideBarContainer.CloseComponent();
                sideBarContainer.OpenComponent<SideBar>(1);
                sideBarContainer.AddAttribute(2, "ChildContent", (RenderFragment)(sideBar =>
                {
                    sideBar.OpenComponent<NewActions>(0);
                    sideBar.CloseComponent();
                    sideBar.OpenComponent<LeftSideMenu.LeftSideMenu>(1);
                    sideBar.CloseComponent();
                }));
                sideBarContainer.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<ContentWrapper>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();

            builder.OpenComponent<ControlSideBar>(9);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(controlSideBar =>
            {
                controlSideBar.OpenComponent<RightSideMenu>(0);
                controlSideBar.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "aria-label", "Fotter");
            builder.AddAttribute(13, "role", "region");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "style", "background-color: #f4f6f9");
            builder.OpenComponent<BackToTop.BackToTop>(16);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenComponent<MMainFooter>(17);
            builder.AddAttribute(18, "SmallText", true);
            builder.AddAttribute(19, "Default", (RenderFragment)RenderFooterDefault);
            builder.AddAttribute(20, "Right", (RenderFragment)RenderFooterRight);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenComponent<MMLogOffModal>(21);
            builder.CloseComponent();

            // The modal exists in the tree only while the flag is set. The notify handler sets the
            // flag and re-renders before scripting the open click.
            if (sessionIdleElspsed)
            {
                builder.OpenComponent<MMExpiredSessionModal>(22);
                builder.AddAttribute(23, "Content", (RenderFragment)RenderExpiredSessionContent);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Content area: the breadcrumb, toasts anchored bottom right, the page Body in a padded
        /// div, and the admin-only state modal.
        /// </summary>
        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid");
            builder.OpenComponent<MMBreadcrum>(2);
            builder.CloseComponent();
            builder.OpenComponent<BlazoredToasts>(3);
            builder.AddAttribute(4, "Position", ToastPosition.BottomRight);
            builder.CloseComponent();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "p-3");
            builder.AddContent(7, Body);
            builder.CloseElement();
            // Admin-only: a modal showing MMState, whose instance is stored in
            // State.StateModalInfo for use elsewhere through the shared state.
            if (State.UserInfo.IsAdmin)
            {
                builder.OpenComponent<GenericModal>(8);
                builder.AddAttribute(9, "ModalId", "StateInfo-GenericModal");
                builder.AddAttribute(10, "ModalHeader", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(0, "<h1 class=\"modal-title fs-5\" id=\"StateInfo-\">State Info</h1>");
                }));
                builder.AddAttribute(11, "ModalBody", (RenderFragment)(body =>
                {
                    body.OpenComponent<MMState>(0);
                    body.CloseComponent();
                }));
                // Runs when the modal instance is set, replacing whatever reference the shared
                // state held.
                builder.AddComponentReferenceCapture(12, modal => State.StateModalInfo = (GenericModal)modal);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        private void RenderFooterDefault(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mm-text-footer");
            builder.OpenElement(2, "strong");
            // The alias comes from the system info loaded at start-up.
            builder.AddContent(3, State.SystemInfo.Alias);
            builder.CloseElement();
            // Admins get a debug checkbox. Each click flips State.IsDebugMode and notifies state
            // subscribers, including this layout.
            if (State.UserInfo.IsAdmin)
            {
                builder.AddMarkupContent(4, "<span>&nbsp;|&nbsp;</span>");
                builder.OpenElement(5, "input");
                builder.AddAttribute(6, "type", "checkbox");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetDebugMode));
                builder.AddAttribute(8, "aria-label", "debug mode");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void RenderFooterRight(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mm-text-footer");
            builder.AddContent(2, "1998-");
            // The year comes from the UTC clock at each render.
            builder.AddContent(3, DateTime.UtcNow.Year);
            builder.AddContent(4, ", Powered by ErgoBPM ");
            builder.AddContent(5, GetVersion());
            builder.CloseElement();
        }

        private void RenderExpiredSessionContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-header");
            builder.OpenElement(2, "h4");
            builder.AddAttribute(3, "class", "modal-title");
            builder.AddContent(4, Localizer["Extend or close your session"].Value);
            builder.CloseElement();
            // Hidden close button. The OnCloseNotifySessionEnding handler clicks it by id to
            // dismiss the modal from code.
            builder.AddMarkupContent(5, "<button type=\"button\" id=\"mm-expired-modal-close\" class=\"btn-close d-none\" data-bs-dismiss=\"modal\" aria-label=\"Close\"></button>");
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-body");
            builder.OpenElement(8, "span");
            builder.OpenComponent<MMCountdown>(9);
            // The countdown starts from the worker's TimeLeft as read at render time.
            builder.AddAttribute(10, "CountdownTime", sessionWorker.TimeLeft);
            builder.AddAttribute(11, "CountdownPositionFixed", true);
            builder.AddAttribute(12, "MessageSuffix", Localizer["Minutes to close the session"].Value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "modal-footer justify-content-between");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "btn btn-default");
            builder.AddAttribute(18, "data-dismiss", "modal");
            // Extend resets the worker's checker, and preventDefault keeps the browser's default
            // click action from running.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetTimer));
            builder.AddEventPreventDefaultAttribute(20, "onclick", true);
            builder.AddContent(21, Localizer["Extend session"].Value);
            builder.CloseElement();
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "btn btn-primary");
            // Signs out with the login page as the return target rather than the current address.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BeginLogOut()));
            builder.AddEventPreventDefaultAttribute(26, "onclick", true);
            builder.AddContent(27, Localizer["Close session and exit"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        private string GetVersion()
        {
            // Each step is null-conditional, so a missing assembly, name or version falls back to
            // the fixed string.
            string? version = System.Reflection.Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString();
            return version ?? "7.0.?";
        }
        private void SetDebugMode()
        {
            State.IsDebugMode = !State.IsDebugMode;
            State.StateChanged();
            

        }
        /// <summary>
        /// Stops both timers so neither fires again, then signs out with the current address as the
        /// return target.
        /// </summary>
        private void SessionIdleEnded(System.Object sender, System.Timers.ElapsedEventArgs eventArgs)
        {
            tmrLogout.Stop();
            tmrWakeup.Stop();
            this.BeginLogOut(NavigationManager.Uri);
        }
        /// <summary>
        /// Called on clicks in the shell and on Extend session. Only the worker's checker is reset;
        /// the two timers are untouched.
        /// </summary>
        private void ResetTimer()
        {
            sessionWorker.ResetSessionChecker();
        }
        protected override async Task OnInitializedAsync()
        {
            // The info fetch finishes before any handler below is attached, so session events
            // raised while it runs have no listener here.
            await GetStarInfoAsync();
            await base.OnInitializedAsync();
            
            // Any shared-state change re-renders the layout; Dispose removes this subscription.
            State.ChangeState += this.StateHasChanged;

            sessionWorker.OnRefreshSession += (object sender, RefreshEventArgs eventArgs) => {
                // Pings api/wakeup without awaiting it, and the response is discarded.
                var resp = httpClient.Get<string>("api/wakeup").ConfigureAwait(false);
            };
            sessionWorker.OnNotifySessionEnding += (object sender, NotifySessionEventArgs eventArgs) => {
                // Sets the flag and renders so the modal exists, clicks its opener through script,
                // then queues one more render through InvokeAsync on the renderer's context.
                sessionIdleElspsed = true;
                StateHasChanged();
                JS.ElementClick("#mm-expired-modal-open").ConfigureAwait(false);
                InvokeAsync(StateHasChanged);
            };
            sessionWorker.OnCloseNotifySessionEnding += (object sender, CloseNotifySessionEventArgs eventArgs) => {
                // Clears the flag without rendering, so the modal stays in the tree until the next
                // render.
                sessionIdleElspsed = false;
                JS.ElementClick("#mm-expired-modal-close").ConfigureAwait(false);
            };

            sessionWorker.OnEndSession += (object sender, EndSessionEventArgs eventArgs) => {
                // The session is over: sign out, keeping the current address as the return target.
                BeginLogOut(NavigationManager.Uri);
            };
            
        }

        public void Dispose()
        {
            // The layout disposes the worker it was given, then drops its state subscriptions.
            sessionWorker?.Dispose();
            State.ChangeState -= this.StateHasChanged;
            if(State.Breadcrumb != null)
            {
                State.Breadcrumb.OnChange -= StateHasChanged;
            }
        }

        protected override void OnParametersSet()
        {
            // The layout gets a new Body on each page change, so any left-menu content a page
            // injected is cleared before the next page renders.
            navBarLeftInjectableMenu.SetContent(null);
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // Both script calls run after every render and are not awaited.
            JS.InvokeVoidAsync("app.leftMenuCollapsed", "");
            JS.InvokeVoidAsync("app.initializePushmenu", "");

            return base.OnAfterRenderAsync(firstRender);

        }

        /// <summary>
        /// These three handlers only navigate, and HandleContent goes to the same route as
        /// SeeAllMessages.
        /// </summary>
        void SeeAllMessages(Tuple<IDropdownFooter, MouseEventArgs> args)
        {
            NavigationManager.NavigateTo("messages/see-all-messages");
        }

        void HandleContent(Tuple<INavBarMenuItem, MouseEventArgs> args)
        {
            NavigationManager.NavigateTo("messages/see-all-messages");
        }

        void SeeAllNotifications(Tuple<IDropdownFooter, MouseEventArgs> args)
        {
            NavigationManager.NavigateTo("messages/see-all-notifications");
        }

        protected override void OnAfterRender(bool isFirstRender)
        {
            // The layout flags are reapplied after every render: navbar and sidebar fixed, footer
            // not fixed.
            layoutManager.IsFooterFixed = false;
            layoutManager.IsNavBarFixed = true;
            layoutManager.IsSideBarFixed = true;

            base.OnAfterRender(isFirstRender);
        }

        private void BeginLogOut()
        {
            // NavigateToLogout sends the user through the authentication logout route and returns
            // them to the login page afterwards.
            NavigationManager.NavigateToLogout("authentication/logout","authentication/login" );
        }

        private void BeginLogOut(string returnUrl)
        {
            // Turns the absolute address into a root-relative path. With base X/ and address
            // X/orders/5, the return path is /orders/5.
            NavigationManager.NavigateToLogout("authentication/logout", "/" + returnUrl.Replace(NavigationManager.BaseUri, ""));
        }

        private async Task GetStarInfoAsync(){
            try
            {
                
                var httpResult = await httpClient.Get<AppInfoDto>("api/systeminfo");
                // Nothing is stored unless a result came back with a success status. On failure,
                // State keeps its previous values.
                if(httpResult != null){
                    if(httpResult.HttpResponseMessage.IsSuccessStatusCode)
                    {
                        // Config and User from the response replace the shared state's system and
                        // user info.
                        State.SystemInfo = httpResult?.Response.Config;
                        State.UserInfo = httpResult?.Response.User;
                    } 
                }
            }
            catch (Exception e)
            {
                // Errors are written to the console and swallowed, so start-up continues without
                // system or user info.
                Console.WriteLine(e.Message);
            }
        }

         /// <summary>
         /// Stopped by SessionIdleEnded.
         /// </summary>
         System.Timers.Timer tmrLogout = new System.Timers.Timer();
        System.Timers.Timer tmrWakeup = new System.Timers.Timer();
        DateTime dt = DateTime.Now;

        

       
    }
}
