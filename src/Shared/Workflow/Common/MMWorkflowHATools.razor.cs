/*
 * Renders a two-column toolbar: a search box with a button on the left and a labelled toggle
 * switch on the right. Enter in the box or on the button, or a click on the button, reads the
 * box's text through the JavaScript function enterSelectFind and passes it to OnSearch. A click or
 * Enter on the switch reads the same text and passes it to OnSystemSwich. The id built from IdTab
 * ties the rendered input to the id handed to JavaScript, so the two must stay in step.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace SharedUI.Shared.Workflow.Common
{
    public class MMWorkflowHATools : ComponentBase
    {
        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;


        /// <summary>
        /// Each callback receives the text read back through JavaScript from the search input, not
        /// the switch state.
        /// </summary>
        [Parameter] public EventCallback<string> OnSearch { get; set; } 
        [Parameter] public EventCallback<string> OnSystemSwich { get; set; } 

        /// <summary>
        /// Shown as the switch's visible label and reused as its aria-label.
        /// </summary>
        [Parameter] public string SectionSystem { get; set; }

        /// <summary>
        /// Only sets the switch's checked attribute when rendering; nothing in the component writes
        /// it back.
        /// </summary>
        [Parameter] public bool IsIncludeSystem { get; set; } 

        /// <summary>
        /// Prefix for element ids: the input gets IdTab + "-search" and the button IdTab +
        /// "-search-button", so two instances with the same IdTab would render duplicate ids.
        /// </summary>
        [Parameter] public string IdTab { get; set; }

        /// <summary>
        /// Inserted into both aria-labels; with "Task" they read "Search Task History".
        /// </summary>
        [Parameter] public string SearchCritery { get; set; }

        /// <summary>
        /// Bound to the input's value through onchange, and overwritten with the JavaScript result
        /// before each callback fires.
        /// </summary>
        public string SearchText { get; set; } 


        /// <summary>
        /// Handles keys on the switch; any key other than Enter or NumpadEnter is ignored.
        /// </summary>
        private async Task OnSystemEnter(KeyboardEventArgs e)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                // SearchText is set to the returned string before the callback runs, so the
                // callback and the bound input see the same text.
                this.SearchText =
                    await JS.InvokeAsync<string>("enterSelectFind", this.IdTab + "-search");
                await OnSystemSwich.InvokeAsync(SearchText);
            }
        }

        /// <summary>
        /// Click handler for the switch: the same read-then-notify steps as OnSystemEnter, without
        /// the key check.
        /// </summary>
        private async Task OnSystemClick()
        {
            this.SearchText =
                await JS.InvokeAsync<string>("enterSelectFind", this.IdTab + "-search");
            await OnSystemSwich.InvokeAsync(SearchText);
        }
        /// <summary>
        /// Attached to both the input and the button, so Enter in either one starts a search.
        /// </summary>
        private async Task OnSearchEnter(KeyboardEventArgs e)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                this.SearchText =
                    await JS.InvokeAsync<string>("enterSelectFind", this.IdTab + "-search");
                await OnSearch.InvokeAsync(SearchText);
            }

        }

        /// <summary>
        /// Click handler for the search button.
        /// </summary>
        private async Task OnSearchClick()
        {
            this.SearchText =
                await JS.InvokeAsync<string>("enterSelectFind", this.IdTab + "-search");
            await OnSearch.InvokeAsync(SearchText);
        }

        /// <summary>
        /// The sequence numbers are fixed literals that the renderer uses to match elements between
        /// renders, so each must stay unique and must not depend on runtime values.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "margin-top: 0.25rem;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "mm-tab-search-tool");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mm-tab-tool-label");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "style", "margin-right: 5px;");
            // Localized label followed by a literal colon, e.g. "Search:".
            builder.AddContent(11, (string)Localizer["Search"]);
            builder.AddContent(12, ":");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "style", "margin: 0.25rem;");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "mm-tab-input-group-search");
            builder.OpenElement(17, "input");
            builder.AddAttribute(18, "id", IdTab + "-search");
            builder.AddAttribute(19, "type", "text");
            builder.AddAttribute(20, "class", "form-control");
            builder.AddAttribute(21, "aria-label", "Search " + SearchCritery + " History");
            builder.AddAttribute(22, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => OnSearchEnter(e)));
            // The value attribute, the onchange binder and SetUpdatesAttributeName together form a
            // two-way binding: the renderer knows that onchange updates value and keeps the DOM
            // value matched to SearchText.
            builder.AddAttribute(23, "value", BindConverter.FormatValue(SearchText));
            builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => SearchText = value, SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "aria-label", "Search " + SearchCritery + " History");
            builder.AddAttribute(28, "id", IdTab + "-search-button");
            builder.AddAttribute(29, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => OnSearchEnter(e)));
            // The button handles both keydown and click, and either one searches.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSearchClick()));
            builder.AddAttribute(31, "class", "input-group-btn btn btn-default customEdit material-symbols-outlined");
            builder.AddMarkupContent(32, "<i class=\"fa-solid fa-magnifying-glass\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "col");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "mm-tab-system-tool");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "mm-tab-tool-label");
            builder.OpenElement(39, "div");
            builder.AddContent(40, SectionSystem);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "style", "margin: 0.25rem;");
            builder.OpenElement(43, "label");
            builder.AddAttribute(44, "class", "switch");
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "type", "checkbox");
            builder.AddAttribute(47, "aria-label", SectionSystem);
            // A true value renders the box checked, and false leaves it unchecked.
            builder.AddAttribute(48, "checked", IsIncludeSystem);
            // The click and key handlers don't read the checkbox state; they forward the current
            // search text.
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSystemClick()));
            builder.AddAttribute(50, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => OnSystemEnter(e)));
            builder.CloseElement();
            builder.AddMarkupContent(51, "<span class=\"slider round\"></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }

}
