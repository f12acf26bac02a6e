/*
 * Loads the user's shortcut tiles from the API and renders them under a localized heading as a
 * list of colored link cards. Shortcuts doubles as the load state: null shows a loading
 * placeholder, and once OnInitializedAsync completes it holds a list, possibly empty. Each card
 * sits in a list item and is labeled with its position for screen readers.
 */
using Metis.WebUI.Shared.Welcome;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using System.Net.Http.Json;

namespace SharedUI.Shared.Welcome;

public class WelcomeShortcuts : ComponentBase
{
    [Inject]
    public HttpClient Http { get; set; }
    [Inject]
    private NavigationManager Navigation { get; set; }

    public List<WelcomeShorcutsVm> Shortcuts { get; set; } 

    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; }
    public WelcomeShortcuts()
    {
        // Stays null until the request completes: BuildRenderTree shows the loading placeholder
        // while it is null, and an empty list is a finished load with no shortcuts.
        Shortcuts = null;
    }


    protected override async Task OnInitializedAsync()
    {
        try
        {        
            List<WelcomeShorcutsVm>? model = await Http.GetFromJsonAsync<List<WelcomeShorcutsVm>>("api/WelcomeShortcuts");

            // A null response becomes an empty list: a finished load with no shortcuts.
            Shortcuts = model ?? Enumerable.Empty<WelcomeShorcutsVm>().ToList();
        }
        catch (AccessTokenNotAvailableException exception)
        {
            // Shortcuts stays null on this path, so the loading placeholder remains while the
            // browser follows the redirect.
            exception.Redirect();
        }
    }

    /// <summary>
    /// Navigates inside the app without forcing a full reload and without replacing the current
    /// history entry.
    /// </summary>
    private void NavTo(string url) => Navigation?.NavigateTo(url, false, false);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "aria-labelledby", "shortcuts");
        builder.AddAttribute(2, "b-8pbucn96a6");
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "id", "shortcuts");
        builder.AddAttribute(5, "b-8pbucn96a6");
        // Value gives the translated text, or the key itself when no translation exists.
        builder.AddContent(6, Localizer["Click on shortcuts below to get started on your work."].Value);
        builder.CloseElement();
        if (Shortcuts == null)
        {
            builder.OpenComponent<MMSmallCardLoading>(7);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row mt-2");
            builder.AddAttribute(10, "role", "list");
            builder.AddAttribute(11, "b-8pbucn96a6");
            int position = 1;
            // An empty list produces the list container with no items, unlike null, which shows
            // the placeholder.
            foreach (var shortcut in Shortcuts)
            {
                IDictionary<string, object> attributes = new Dictionary<string, object>();
                // Example: the second of five shortcuts gets "Title Description 2 of 5"; this
                // label is used as is and not passed through the localizer.
                attributes.Add("aria-label", $"{shortcut.Title} {shortcut.Description} {position} of {Shortcuts.Count}");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "role", "listitem");
                builder.AddAttribute(14, "class", "col-md-6 col-lg-3");
                builder.AddAttribute(15, "b-8pbucn96a6");
                builder.OpenComponent<MMCardGeneric>(16);
                builder.AddAttribute(17, "Link", shortcut.Uri);
                // The layout columns are on the wrapping listitem div, so the card's own container
                // class is a single space.
                builder.AddAttribute(18, "CardContainerCssClass", " ");
                builder.AddAttribute(19, "CardAdditionalCssClass", "welcome-card-shortcut-decor cursor-pointer");
                // Colors go into the inline style text as given; for example "#336699" yields
                // "background-color:#336699;".
                builder.AddAttribute(20, "CardFooterStyle", "background-color:" + shortcut.Color + ";");
                builder.AddAttribute(21, "AdditionalParameters", attributes);
                // Each foreach pass has its own shortcut variable, so every captured fragment
                // shows that card's own description and title.
                builder.AddAttribute(22, "CardBody", (RenderFragment)(content =>
                {
                    content.OpenElement(23, "div");
                    content.AddAttribute(24, "class", "shortcut-text");
                    content.AddAttribute(25, "b-8pbucn96a6");
                    content.AddContent(26, shortcut.Description);
                    content.CloseElement();
                }));
                builder.AddAttribute(27, "CardFooter", (RenderFragment)(content =>
                {
                    content.OpenElement(28, "span");
                    content.AddAttribute(29, "style", "color: " + shortcut.ColorTetxFooter);
                    content.AddAttribute(30, "class", "ml-4");
                    content.AddAttribute(31, "title", shortcut.Title);
                    content.AddAttribute(32, "b-8pbucn96a6");
                    content.AddContent(33, shortcut.Title);
                    content.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                // Goes up after each card so the aria-label positions run from 1 to
                // Shortcuts.Count.
                position++;
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
