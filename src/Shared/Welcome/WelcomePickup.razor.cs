/*
 * Fetches the user's recent items and renders them as a list of link cards, ending with a fixed
 * card that links to My Tasks. OnInitializedAsync caps a full response and appends that card.
 * BuildRenderTree draws a loading placeholder while the list is empty, and TextTruncate shortens
 * long names for the card body.
 */
using Metis.WebUI.Shared.Welcome;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using System;
using System.Net.Http.Json;

namespace SharedUI.Shared.Welcome;

public class WelcomePickup : ComponentBase
{
    private WelcomePickupVm Model { get; set; } = new();

    [Inject]
    private HttpClient Http { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            Model = await Http.GetFromJsonAsync<WelcomePickupVm>("api/welcomepickup");
            // Example: 8 returned items become 7 plus the appended card, 8 in all; 7 returned
            // items are kept as they are and also reach 8 with the extra card.
            if (Model?.HomePickupDtos.Count == 8)
            {
                //When three rows, remove the last one to make two rows
                Model.HomePickupDtos.RemoveAt(Model.HomePickupDtos.Count - 1);
            }

            // Appended on every successful load, so even an empty response yields one card and the
            // placeholder goes away; if the response body was null, Model is null and nothing is
            // added.
            Model?.HomePickupDtos.Add(new WelcomePickupDto()
            {
                Oid = 0,
                Name = Localizer["See more in My Tasks..."],
                UriPath = "/mytasks",
                TypeName = "My Tasks"
            });
        }
        catch (AccessTokenNotAvailableException exception)
        {
            // Only a missing token is handled here, by navigating to the redirect the exception
            // carries.
            exception.Redirect();
        }
    }

    /// <summary>
    /// Shortens only text longer than 100 characters. With maxlength 80, a 120-character name
    /// becomes its first 77 characters plus "...", 80 in all, while a 90-character name is returned
    /// whole.
    /// </summary>
    private static string TextTruncate(int maxlength, string text)
    {

        if (text.Length > 100)
        {
            var tlength = text.Length;

            if (tlength > maxlength)
            {
                return (text.Substring(0, (maxlength - 3)) + "...");
            }
            else
            {
                return text;
            }
        }
        else
        {
            return text;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "aria-labelledby", "pickups");
        builder.AddAttribute(2, "b-a4gjb3d4p1");
        builder.AddMarkupContent(3, "<h3 id=\"pickups\" b-a4gjb3d4p1>Pick up where you left off.</h3>");
        // The placeholder shows while the list is empty; a null Model compares false here and
        // renders an empty list container instead.
        if (Model?.HomePickupDtos.Count == 0)
        {
            builder.OpenComponent<MMSmallCardLoading>(4);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row mt-2");
            builder.AddAttribute(7, "role", "list");
            builder.AddAttribute(8, "b-a4gjb3d4p1");
            int position = 1;
            foreach (var pickup in Model?.HomePickupDtos ?? Enumerable.Empty<WelcomePickupDto>())
            {
                IDictionary<string, object> attributes = new Dictionary<string, object>();
                // Gives a label such as "Report Task 3 of 8", built from name, type and 1-based
                // position, and uses it as a localizer key.
                attributes.Add("aria-label", Localizer[$"{pickup.Name} {pickup.TypeName} {position} of {Model?.HomePickupDtos.Count}"]);
                attributes.Add("title", Localizer[pickup.Name]);

                builder.OpenComponent<MMCardGeneric>(9);
                builder.AddAttribute(10, "Link", pickup.UriPath);
                builder.AddAttribute(11, "CardContainerCssClass", "col-md-6 col-lg-3");
                builder.AddAttribute(12, "AdditionalParameters", attributes);
                // Each foreach pass has its own pickup variable, so every captured fragment shows
                // its own item's name.
                builder.AddAttribute(13, "CardBody", (RenderFragment)(content =>
                {
                    content.OpenElement(14, "div");
                    content.AddAttribute(15, "class", "pickup-body");
                    content.AddAttribute(16, "b-a4gjb3d4p1");
                    // The localized name is cut to 80 characters for display, while the title
                    // attribute above keeps the full text.
                    content.AddContent(17, TextTruncate(80, Localizer[pickup.Name]));
                    content.CloseElement();
                }));
                builder.AddAttribute(18, "CardFooter", (RenderFragment)(content =>
                {
                    content.OpenElement(19, "span");
                    content.AddAttribute(20, "class", "ml-4");
                    content.AddAttribute(21, "title", pickup.TypeName);
                    content.AddAttribute(22, "b-a4gjb3d4p1");
                    content.AddContent(23, pickup.TypeName);
                    content.CloseElement();
                }));
                builder.CloseComponent();
                position++;
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
