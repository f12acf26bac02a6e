/*
 * Shows the New modal's methods as selectable cards with a case-insensitive search over name and
 * description. OnAfterRender keeps allMethods as an unfiltered snapshot of the longest list seen.
 * OnClickFind narrows or restores the visible list by replacing HomeMethodsDtos on the Methods
 * object it was given. SelectMethod records the shortcut context in the app state, navigates to
 * the method's page and notifies the parent through ItemSeleccionado. The component re-renders on
 * every app state change, subscribing in OnInitialized and unsubscribing in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using Metis.WebUI.Shared.Home;
using System.Collections.Generic;
using System;
using System.Linq;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.LeftSideMenu
{
    public partial class NewActionsItems : IDisposable
    {
        private Dictionary<string, object> _extraAttributesCard = new Dictionary<string, object>();
        private string _searched = string.Empty;
        private int _elementsFounded = 0;
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] Helpers.MMAppState State { get; set; }
        [Inject] IStringLocalizer<Resources> Localizer { get; set; } = null;
        [Parameter] public MethodVm Methods { get; set; }
        [Parameter] public EventCallback ItemSeleccionado { get; set; }
        List<MethodDto> allMethods { get; set; }
        [Parameter] public bool focusSearch { get; set; }
        public bool _showInitialAlert = false;
        protected override void OnInitialized()
        {
            State.ChangeState += StateHasChanged;
        }
        protected override void OnAfterRender(bool firstRender)
        {

            List<MethodDto> copyMethods = Methods.HomeMethodsDtos.Select(m => m).ToList();
            int thisMethodsCount = allMethods == null ? 0 : allMethods.Count();
            // Only a longer list replaces the snapshot, so a shorter filtered list never
            // overwrites the full one: with 10 methods stored, a search leaving 3 keeps allMethods
            // at 10.
            if (copyMethods.Count > thisMethodsCount)
            {
                allMethods = copyMethods.ToList();
            }
            // Reset after every render, so the toggle made by a search lasts only until the next
            // render.
            _showInitialAlert = false;
            base.OnAfterRender(firstRender);
        }
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
        }

        private void OnClickFind(string searched)
        {
            // Blank or whitespace-only input restores the full list from the snapshot and clears
            // the remembered search text.
            if (searched.Trim().Equals(""))
            {
                Methods.HomeMethodsDtos = allMethods.Select(m => m).ToList();
                _searched = "";
            }
            else
            {
                _searched = searched;
                // A non-empty current list is filtered further, so successive searches narrow:
                // "inv" then "invo" looks only within the "inv" matches. When the current list is
                // empty, the search falls back to the full snapshot.
                if (Methods.HomeMethodsDtos.Count > 0)
                {
                    Methods.HomeMethodsDtos =
                    Methods.HomeMethodsDtos.Where(
                        m => m.Description.ToUpperInvariant().Contains(searched.ToUpperInvariant())
                            ||
                        m.Name.ToUpperInvariant().Contains(searched.ToUpperInvariant()))
                    .ToList();
                }
                else
                {
                    Methods.HomeMethodsDtos =
                        allMethods.Where(
                            m => m.Description.ToUpperInvariant().Contains(searched.ToUpperInvariant())
                                ||
                            m.Name.ToUpperInvariant().Contains(searched.ToUpperInvariant()))
                        .ToList();
                }
            }
            // Flips on every search, including a blank one, and OnAfterRender sets it back to
            // false.
            _showInitialAlert = !_showInitialAlert;
        }

        private void CardSeleccionada()
        {
            ItemSeleccionado.InvokeAsync();
        }
        private void SelectMethod(MethodDto method)
        {
            // The context is set before StateChanged so subscribers see the shortcut region,
            // identity and section together, ahead of navigation.
            State.CurrentContext.RegionKey = "SHORTCUTS";
            State.CurrentContext.Identity = "1";
            State.CurrentContext.SectionKey = "HOME";
            State.StateChanged();
            NavigationManager.NavigateTo($"/new/{method.Oid}");
            // Runs after NavigateTo. The callback's task is not awaited, so this method returns
            // without waiting for the parent's handler.
            CardSeleccionada();
        }
        public void Enter(KeyboardEventArgs e, MethodDto method)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                SelectMethod(method);
            }
        }
        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }
        /// <summary>
        /// Returns "" for null, otherwise cuts the text to lenghtReq characters and appends "...".
        /// For example, "Invoice" with 3 gives "Inv...", while "Inv" is returned unchanged.
        /// </summary>
        private string maxLenghtTo(string cadena, int lenghtReq)
        {
            if (cadena == null)
            {
                return "";
            }
            else if (cadena.Length > lenghtReq)
            {
                return cadena.Substring(0, lenghtReq) + "...";
            }
            else
            {
                return cadena;
            }
        }
    }
}
