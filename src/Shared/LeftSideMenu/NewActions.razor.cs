/*
 * Drives the New modal. It loads the method list from api/homemethods when the component starts
 * and again each time the modal opens. Click, Enter, NumpadEnter and Space toggle the modal, and
 * after each toggle a JavaScript focusOn call moves focus to the search input when the modal is
 * open or to the New button when it is closed. A missing access token during either load hands off
 * to Redirect instead of surfacing an error.
 */
#nullable disable warnings

using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;

using Metis.WebUI.Shared.Home;

using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;

namespace SharedUI.Shared.LeftSideMenu
{

    public partial class NewActions
    {

        [Parameter]
        public bool ShowModal { get; set; } = false;
        private MethodVm _methods = new MethodVm();
        [Inject]
        HttpClient Http { get; set; } = null;
        [Inject]
        MMAppState State { get; set; } = null;
        [Inject]
        IJSRuntime JS { get; set; } = null;
        bool focusInSearch = true;
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; } = null;
        private ElementReference _modalWindow;
        public string Title { get; private set; }
        ElementReference? firsObj { get; set; }

        protected override async Task OnInitializedAsync()
        {
            Title = Localizer["New"];
            try
            {
                _methods = await Http.GetFromJsonAsync<MethodVm>("api/homemethods");
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // _methods keeps the empty MethodVm created with the field, so rendering continues
                // with no methods while the redirect happens.
                exception.Redirect();
            }
        }


        private async Task SwShowModal()
        {
            ShowModal = !ShowModal;
            if (ShowModal)
            {
                try
                {
                    // The list is reloaded only on opening, so it matches the server at that
                    // moment; closing makes no request.
                    _methods = await Http.GetFromJsonAsync<MethodVm>("api/homemethods");
                }
                catch (AccessTokenNotAvailableException exception)
                {
                    exception.Redirect();
                }
            }
            // A render is requested before the focus call so the markup matching the chosen
            // selector follows the new ShowModal value.
            StateHasChanged();
            string focusAfterOn = ShowModal ? ".modal .input-search" : ".mm-btn-new";
            await JS.InvokeVoidAsync("focusOn", focusAfterOn);
        }

        public async Task Enter(KeyboardEventArgs e)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                // Awaited, so the event renders after it and its failures are seen, as on a click.
                await SwShowModal();
            }
        }

        public async Task KeyPressed(KeyboardEventArgs e)
        {

            switch (e.Code)
            {
                case "NumpadEnter":
                case "Space":
                case "Enter":
                    await SwShowModal();
                    break;
                case "Tab":
                    // Tab only sets the flag and leaves the modal as it is.
                    focusInSearch = true;
                    break;
            }
        }
    }
}
