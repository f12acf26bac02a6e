/*
 * Shows a modal during and after a save, driven by the WFResult parameter. With no result yet, it
 * shows "Saving..." and a generic loader. A result with no messages closes the modal through
 * JavaScript and continues the save at once. A result with messages shows "Saved" and the message
 * list. If the status is acceptable, an Ok button appears and a ten-second timer continues the
 * save by itself. Otherwise a Back button reports false. Every way out goes through
 * OnSavingContinue, and Dispose stops the timer and resets the modal state through JavaScript.
 */
using Metis.Domain.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using Timer = System.Timers.Timer;
using Message = Metis.Domain.Common.Message;
using System;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls.Common.SaveMethod
{
    public class MMMethodSaveLoadingModal : ComponentBase, IDisposable
    {
        private DateTime _currentDate = DateTime.Now;

        /// <summary>
        /// Created at most once, and only for a result that has messages and an acceptable status;
        /// the null check keeps later parameter sets from starting a second timer.
        /// </summary>
        private Timer _timer;
        private int _countdown { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject]
        private MMAppState State { get; set; }

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        [Parameter]
        public MWorkflowResult WFResult { get; set; }

        [Parameter]
        public EventCallback<bool> OnSavingContinue { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Title, body and footer all switch on this one flag, so an empty message array is
            // treated like no result at all.
            bool hasMessages = WFResult != null && WFResult.Messages != null && WFResult.Messages.Length != 0;

            // The modal below is rendered already visible through the show class and
            // display:block. These two pieces are plain markup: a hidden open button aimed at the
            // modal's id, and a static backdrop.
            builder.AddMarkupContent(0,
                "<button type=\"button\" class=\"btn btn-primary d-none\" id=\"mm-method-loading-modal-open\" data-bs-toggle=\"modal\" data-bs-target=\"#mm-method-loading-modal\"></button>" +
                "<div data-bs-backdrop=\"static\" data-bs-keyboard=\"false\" class=\"modal-backdrop fade show\"></div>");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "modal fade show");
            builder.AddAttribute(3, "style", "z-index: 20000 !important; height:auto; display:block;");
            builder.AddAttribute(4, "id", "mm-method-loading-modal");
            builder.AddAttribute(5, "tabindex", "-1");
            builder.AddAttribute(6, "aria-hidden", "true");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-dialog modal-dialog-scrollable");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-content");

            // Header
            builder.OpenElement(11, "div");
            // The header is hidden with d-none; it still carries the close button with the id
            // mm-method-loading-modal-close.
            builder.AddAttribute(12, "class", "modal-header d-none");
            builder.OpenElement(13, "h1");
            builder.AddAttribute(14, "class", "modal-title fs-5");
            builder.AddAttribute(15, "id", "mm-method-loading-moda-label");
            builder.AddContent(16, Localizer["Saving"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(17, "<button type=\"button\" id=\"mm-method-loading-modal-close\" class=\"btn-close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"></button>");
            builder.CloseElement();

            // Body
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "modal-body");
            // For example, the title reads the localized "Saving" plus "..." while waiting, and
            // the localized "Saved" once messages have arrived.
            string title = hasMessages ? Localizer["Saved"].Value : Localizer["Saving"].Value + "...";
            builder.OpenElement(20, "center");
            builder.OpenElement(21, "h3");
            builder.AddContent(22, title);
            builder.CloseElement();
            builder.CloseElement();
            if (hasMessages)
            {
                builder.OpenComponent<MMLoaderMessageBox>(23);
                builder.AddAttribute(24, "Messages", WFResult.Messages);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MMLoaderGeneric>(25);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Footer
            if (hasMessages)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "modal-footer");
                builder.AddMarkupContent(28, "<div>&nbsp;</div>");
                // The Ok button continues the save with true, and the Back button reports false,
                // so the parent decides what to do after a failed save.
                if (WFResult.HasAnAcceptableStatus())
                {
                    builder.OpenElement(29, "button");
                    builder.AddAttribute(30, "class", "col-3 btn btn-outline-primary");
                    builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetModalSavingFeedBack(true)));
                    builder.AddContent(32, $"{Localizer["Ok"]} ");
                    // The seconds left before the modal continues by itself.
                    builder.OpenComponent<MMCountdownSaving>(33);
                    builder.AddAttribute(34, "Time", _countdown);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(35, "button");
                    builder.AddAttribute(36, "class", "col-3 btn btn-outline-primary");
                    builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetModalSavingFeedBack(false)));
                    builder.AddContent(38, Localizer["Back"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The JavaScript calls and the callback are started without being awaited, and the method
        /// returns a completed task.
        /// </summary>
        protected override Task OnParametersSetAsync()
        {
            if (WFResult != null)
            {
                // A result with nothing to show needs no user action: the modal is closed, the
                // body state is reset and the save continues with true.
                if (WFResult.Messages == null || WFResult.Messages.Length == 0)
                {
                    JS.InvokeVoidAsync("OpenSavingModal", false);
                    JS.InvokeVoidAsync("BodyModalstate", false);
                    OnSavingContinue.InvokeAsync(true);

                    return Task.CompletedTask;
                }
                // An acceptable result continues by itself when the countdown ends.
                if (_timer == null && WFResult.HasAnAcceptableStatus())
                {
                    // For example, a countdown of 10 gives a 10 000 ms interval. This value is
                    // also handed to MMCountdownSaving for display.
                    _countdown = 10;
                    _timer = new Timer(_countdown * 1000);
                    _timer.Elapsed += _timer_Elapsed;
                    _timer.Start();
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The elapsed handler disables and disposes the timer on its first tick, so it fires once.
        /// It rechecks the status in case WFResult has changed since the timer was started.
        /// </summary>
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _timer.Enabled = false;
            _timer.Dispose();

            if (WFResult.HasAnAcceptableStatus())
            {
                // The timer raises this event off the renderer's context; InvokeAsync moves the
                // callback back onto it.
                InvokeAsync(() => SetModalSavingFeedBack(WFResult.HasAnAcceptableStatus()));
            }
        }

        /// <summary>
        /// Tells the parent whether to go on, then resets the body's modal state through
        /// JavaScript.
        /// </summary>
        private void SetModalSavingFeedBack(bool continueAfterModal)
        {
            OnSavingContinue.InvokeAsync(continueAfterModal);
            JS.InvokeVoidAsync("BodyModalstate", false);
        }

        /// <summary>
        /// Removing the component also stops a pending timer and clears the modal and body state on
        /// the page.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            JS.InvokeVoidAsync("OpenSavingModal", false);
            JS.InvokeVoidAsync("BodyModalstate", false);
        }
    }
}
