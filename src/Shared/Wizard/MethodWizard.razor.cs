/*
 * Blazor page that runs a method as a multi-step wizard. On initialization it builds the
 * breadcrumb, fetches the method from api/method and, when the method carries an XML
 * configuration, records the method in the app context. It then parses that XML into the Wizard
 * and restores any saved progress from api/method/wizardstate. The render tree shows a collapsible
 * step list and a controls manager for the step named by currentKey. That manager's save, previous
 * and cancel callbacks write values into the Wizard metadata, recompute the visible steps and move
 * currentIndex and currentKey together.
 */
using Blazored.Toast.Services;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Common.Language;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Method;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Authorization;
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
using SharedUI.Shared.Methods.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices.JavaScript;
using System.Threading.Tasks;
using System.Web;

namespace SharedUI.Shared.Wizard
{
    /// <summary>
    /// With the routes that lack them, NodeOid and QueueOid stay 0, and GetQuery then drops nodeId
    /// from the request because "0" is one of the default values.
    /// </summary>
    [Route("/mytasks/{ContextIdentity}/wizard/{MethodOid:int}")]
    [Route("/mytasks/{QueueOid:int}/{NodeOid:int}/wizard/{MethodOid:int}")]
    [Route("/wizard/{methodoid:int}")]
    public class MethodWizard : MPageManager
    {
        private IDisplayInfoManager? manager;

        [Parameter] public int MethodOid { get; set; }
        [Parameter] public string? TypeKey { get; set; }
        [Parameter] public string? ContextIdentity { get; set; }
        [Parameter] public int NodeOid { get; set; }

        [Parameter] public int QueueOid { get; set; }

        [Inject] MMAppState State { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private IHttpWrapper Repository { get; set; }
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null;

        [Inject] private IToastService toastService { get; set; } = null;
        [Parameter]
        [SupplyParameterFromQuery]
        public string? Oid { get; set; }
        private MNodeDto _node { get; set; }
        private string _section { get; set; }

        [Parameter]
        [SupplyParameterFromQuery]
        public string? ContextXpath { get; set; }
        /// <summary>
        /// Filled from the loaded method and the current context by AddMEthodToContext, then handed
        /// to State.SetCurrentContext.
        /// </summary>
        public InfoPageVm _infoPage { get; set; } = new();
        private List<MNodeDto> _nodes { get; set; } = new();

        [Parameter]
        [SupplyParameterFromQuery]
        public string? NodeId { get; set; }

        List<Step> steps { get; set; }

        /// <summary>
        /// Copied from Model.DisplayKey after the XML loads and passed to the controls manager.
        /// </summary>
        private string WizardDisplayKey = "";

        private string WizardVersion { get; set; }

        /// <summary>
        /// Starts as an empty instance because BuildRenderTree reads Wizard.XmlConfig on every
        /// render, including renders that happen before GetWizard finishes.
        /// </summary>
        Metis.Domain.Common.Language.Wizard Wizard = new Metis.Domain.Common.Language.Wizard();
        /// <summary>
        /// Stays empty until a wizard loads; it gates both the heading block in BuildRenderTree and
        /// the one-time focus in OnAfterRenderAsync.
        /// </summary>
        private string descriptionWizard = "" ;
        /// <summary>
        /// Key of the current visible step; while empty, the controls manager is not rendered.
        /// </summary>
        private string currentKey = "";
        private int _currentIndex = 0;

        bool IsEndStep= false;
        bool IsFirstStep = false;
        private bool _titleFocused = false;

        [Parameter]
        public string Key { get; set; }
        private string pageReferrer = "/";

        /// <summary>
        /// Assigning the index also recomputes the first and end flags against the current steps
        /// list, so steps must be updated before the index is set. With 4 visible steps, setting 3
        /// gives IsEndStep true and IsFirstStep false. With a single step, setting 0 makes both
        /// true. While steps is null, the comparison is against null and IsEndStep is false.
        /// </summary>
        private int currentIndex {
            get { return _currentIndex; }
            set { _currentIndex = value;
                if (_currentIndex == (steps?.Count - 1))
                {
                    IsEndStep = true;
                }
                else
                {
                    IsEndStep = false;
                }
                if (_currentIndex == 0)
                    IsFirstStep = true;
                else
                    IsFirstStep = false;
            }
        }
        /// <summary>
        /// Kept between calls; GetQuery overwrites the same four keys each time.
        /// </summary>
        private Dictionary<string, string> _datosQuery = new Dictionary<string, string>();

        public MethodVM Model { get; set; } = new MethodVM();

        string xmlDisplayControl = "";

        [Inject]
        private IJSRuntime JS { get; set; }

        // Defaults
        private readonly List<string> _defaults = new List<string>()
        {"false",
         "",
         "0"};


        /// <summary>
        /// The breadcrumb is built before the wizard loads, because LoadWizardState later reads
        /// State.Breadcrumb.CurrentNode.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await BuildConcreteBreadcrum();

            await GetWizard();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The heading renders only once the wizard has loaded (descriptionWizard set), so it is
            // focused once, after the first render that shows it.
            if (!_titleFocused && descriptionWizard != "")
            {
                _titleFocused = true;
                await JS.InvokeVoidAsync("generics.focusHeader", "titleWizard");
            }
        }


        /// <summary>
        /// Called by MethodWizardSteps with an index into the visible steps. The index is assigned
        /// first so the first and end flags follow it.
        /// </summary>
        void StepSelected(int step)
        {
            currentIndex = step;
            currentKey = steps[step].Key;

        }

        /// <summary>
        /// The saved state is restored before the description and version are read, so both come
        /// from the saved wizard whenever LoadWizardState adopts it. The version falls back to
        /// "1.0".
        /// </summary>
        private async Task LoadXMl() {
			var manager = DisplayInfoManager.LoadXml(xmlDisplayControl);
			var loadedWizard = manager.Wizard;
			loadedWizard.CheckXpathSyntax();
			Wizard = loadedWizard;
			steps = Wizard?.GetVisibleSteps().ToList();

            await LoadWizardState();


            descriptionWizard = Wizard.GetParameterValue("description");
            WizardDisplayKey = Model.DisplayKey;
            WizardVersion = Wizard?.GetAttributeValue("Version","1.0");
		}

        /// <summary>
        /// The saved CurrentIndex is the visible index of the last saved step, so the wizard
        /// resumes one step later, clamped to the last step. With 4 visible steps, a saved 1
        /// resumes at 2, while a saved 3 or 5 resumes at 3. An error response, a missing
        /// CurrentIndex or any exception starts at step 0.
        /// </summary>
        private async Task LoadWizardState()
        {
            try
            {
                // Restore the saved wizard state so that every step keeps its values; the node is the
                // one the route names (by oid or by identity), 0 at the root.
                string url = $"api/method/wizardstate?nodeID={State.Breadcrumb.CurrentNode.Oid}&dKey={Model.DisplayKey}";
                var response = await Repository.Get<Metis.Domain.Common.Language.Wizard>(url);
                if (response.Error == false)
                {
                    Metis.Domain.Common.Language.Wizard? savedWizard = response.Response;
                    string? savedIndexValue = savedWizard.Metadata.Controls
                        .Find(c => c.Key.Equals("CurrentIndex", StringComparison.InvariantCultureIgnoreCase))?.Value;

                    if (savedIndexValue == null)
                    {
                        currentIndex = 0;
                        currentKey = steps[0].Key;
                    }
                    else
                    {
                        // The saved wizard replaces the parsed one. ResetXmlManager runs before
                        // GetVisibleSteps, the same order OnStepSave uses after changing metadata.
                        this.Wizard = savedWizard;
                        Wizard.ResetXmlManager();
                        steps = Wizard.GetVisibleSteps().ToList();

                        // Text that is not a number makes Convert.ToInt32 throw, which lands in
                        // the catch and starts at step 0.
                        int savedIndex = Convert.ToInt32(savedIndexValue.OrEmpty(""));
                        if (savedIndex < steps.Count - 1)
                        {
                            currentIndex = savedIndex + 1;
                            currentKey = steps[savedIndex + 1].Key;
                        }
                        else
                        {
                            currentIndex = steps.Count - 1;
                            currentKey = steps[steps.Count - 1].Key;
                        }
                    }
                }
                else
                {
                    currentIndex = 0;
                    currentKey = steps[0].Key;
                }
            }
            catch (Exception ex)
            {
                currentIndex = 0;
                currentKey = steps[0].Key;
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// An error response or an InvalidOperationException clears the breadcrumb and sends the
        /// user to /notfound. A missing token triggers the authentication redirect. A null model or
        /// an empty XmlConfig loads nothing, so descriptionWizard stays empty, steps stays null and
        /// only the bare layout renders.
        /// </summary>
        async Task GetWizard()
        {
            try
            {
                var query = GetQuery();

                string url = $"api/method?{query}";

                var response = await Repository.Get<MethodVM>(url);
            
                if (response.Error == false)
                {
                    Model = response.Response;
                    if (Model is not null )
                    {                    
                        if ((Model.XmlConfig is not null && Model.XmlConfig.ToLower() != ""))
                        {
                            xmlDisplayControl = Model.XmlConfig;

                            AddMEthodToContext();
                            await LoadXMl();
                        }
                    }
                }
                else {
                    State.CleanBreadCrum();
                    NavigationManager.NavigateTo($"/notfound", false, false);
                }   
            }
            catch (InvalidOperationException opex)
            {
                State.CleanBreadCrum();
                NavigationManager.NavigateTo($"/notfound", false, false);
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }


        /// <summary>
        /// Null and default values are skipped, and values are URL-encoded while keys are not. For
        /// example, MethodOid 12, NodeOid 0, XPath "SYSTEM_ROOT" and an empty identity yield only
        /// methodOid=12 and contextXpath=SYSTEM_ROOT, joined by &amp;. An exception returns its
        /// message in place of the query.
        /// </summary>
        string GetQuery()
        {
            _datosQuery ??= new Dictionary<string, string>();

            _datosQuery["methodOid"] = MethodOid.ToString();
            _datosQuery["nodeId"] = NodeOid.ToString();
            _datosQuery["contextXpath"] = State.CurrentContext.XPath;
            _datosQuery["contextIdentity"] = State.CurrentContext.Identity;


            try
            {
                return string.Join("&", _datosQuery.Where(x => x.Value != null && _defaults.Contains(x.Value.ToLower()) == false).Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value)).ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }


        /// <summary>
        /// ReplaceBreadcrum is true only when the context XPath is SYSTEM_ROOT and the section key
        /// is NEW or HOME.
        /// </summary>
        private void AddMEthodToContext()
        {
            _infoPage.Name = Model.Name;
            _infoPage.Title = Model.Name;
            _infoPage.Description = Model.Description;
            _infoPage.SectionKey = State.CurrentContext.SectionKey;
            _infoPage.Xpath = State.CurrentContext.XPath;
            _infoPage.Identity = State.CurrentContext.Identity;
            _infoPage.RegionKey = State.CurrentContext.RegionKey;
            _infoPage.IsSection = false;
            _infoPage.ReplaceBreadcrum = (State.CurrentContext.XPath == "SYSTEM_ROOT" &&
                                          (State.CurrentContext.SectionKey == "NEW" ||
                                           State.CurrentContext.SectionKey == "HOME"
                                          )
                ? true
                : false);
            State.SetCurrentContext(_infoPage);
        }


        /// <summary>
        /// The submitted controls are matched by key against the controls stored in the current
        /// step's metadata. Keys missing from either side are skipped. The step is then marked
        /// saved, MandatoryAfterSave is applied, and the visible steps are recomputed, because
        /// saving can change them. Finally the position is looked up again by key. Moving forward
        /// from the end step leaves the wizard through OnWizardCancel; otherwise it advances one
        /// visible step.
        /// </summary>
        private void OnStepSave(MethodVM modelo, bool toNext, bool isWizardEndStep)
        {

            // The metadata is preloaded before any value is written into it. currentIndex counts
            // the visible steps, so the step is found in the full step list by its key.
            Wizard?.PreloadMetadata();
            int stepIndex = Wizard.Steps.FindIndex(s => s.Key == currentKey);

			Step? currentStep = Wizard?.Steps[stepIndex];

            // Save Key to wizard current step in the Metadata
            Wizard?.SetMetadataValue("stepKey", currentStep?.Key);
            // Set Current Index to the wizard Metadata
            Wizard?.SetMetadataValue("CurrentIndex", currentIndex);

            // Save values to the current step metadata
            var controlsToSave = Wizard?.Steps[stepIndex].Metadata.Controls;
            if (controlsToSave is not null) {
                for (int i = 0; i < controlsToSave.Count; i++) {

                    var findedIcontrol = modelo.Controls.FindIndex(c => c.Key == controlsToSave[i].Key);
                    if (findedIcontrol < 0) {
                        continue;
                    }
                    var iControl = modelo.Controls[findedIcontrol];

                    if (iControl is not null) {
                        // The value is normalized by data type before it is stored in the step
                        // metadata.
                        object value = GetControlValueByType(iControl);
                        currentStep?.SetMetadataValue(iControl.Key, value);
                    }
                }
            }
			Wizard?.Steps[stepIndex].SetMetadataValue("SavedStep", "true");

            FindMandatorySteps(Wizard, stepIndex);

			Wizard?.ResetXmlManager();
			steps = Wizard?.GetVisibleSteps().ToList();

			// currentKey is unchanged here, so this finds the step's position in the recomputed
			// visible list, which can differ from currentIndex.
			var index = steps.FindIndex(s => s.Key == currentKey);
			if (toNext)
			{
				if (IsEndStep)
				{
					OnWizardCancel();
				}
				else
				{
					currentIndex = index + 1;
					currentKey = steps[index + 1].Key;
				}
			}
		}

		/// <summary>
		/// For MONEY and NUMERIC controls, any value that converts to decimal zero is stored as the
		/// integer 0. Other types are stored as GetValueByType returns them. A null control yields
		/// an empty string.
		/// </summary>
		private object GetControlValueByType(BaseControl control) {
			object value = "";
			if (control is null) {
				return value;
			}

			switch (control.DataType) {
				case "MONEY":
				case "NUMERIC":
					value = control.GetValueByType();
					if (Convert.ToDecimal(control.GetValueByType()) == 0) {
						value = 0;
					}
					break;
				default:
					value = control.GetValueByType();
					break;
			}

			return value;
		}

		/// <summary>
		/// MandatoryAfterSave on the saved step lists step keys separated by commas. Each step in
		/// the full list whose key matches gets SavedStep set to "false". For example, "B,C" marks
		/// steps B and C as unsaved. Keys are compared exactly and are not trimmed. Any exception
		/// while reading the attribute counts as no keys.
		/// </summary>
		private void FindMandatorySteps(Metis.Domain.Common.Language.Wizard? wizard, int stepIndex)
		{
			string? mandatoryKeys=null;
            try
            {
                mandatoryKeys = wizard?.Steps[stepIndex].GetAttributeValue("MandatoryAfterSave", null);
            }
            catch (Exception e)
            {
                mandatoryKeys = null;

			}
            if (mandatoryKeys is not null && mandatoryKeys.Length > 0)
			{
				string[] mandatoryKeyArr = mandatoryKeys.Split(",");
				foreach (var itemOfMandatoryKeys in mandatoryKeyArr)
				{
					foreach (var item in wizard.Steps)
					{
						if (item.Key == itemOfMandatoryKeys)
						{
							item.SetMetadataValue("SavedStep", "false");
						}
					}
				}
			}
		}

		/// <summary>
		/// Steps back one position in the visible list, located by currentKey rather than by
		/// currentIndex.
		/// </summary>
		private void OnPreviusClic(MethodVM modelo)
        {
            var index = steps.FindIndex(s => s.Key == currentKey);
            currentIndex = index - 1;
            currentKey = steps[index - 1].Key;
        }

        /// <summary>
        /// Cuts the current URI at "/wizard", so a URI ending in mytasks/5/7/wizard/12 navigates to
        /// the part ending in mytasks/5/7. If "/wizard" is absent, Substring throws on index -1 and
        /// the catch sends the user to "/".
        /// </summary>
        private void OnWizardCancel()         
        {
            try
            {
                string url = NavigationManager.Uri;
                int index = NavigationManager.Uri.IndexOf("/wizard");
                string wiz = url.Substring(0, index);
                NavigationManager.NavigateTo(wiz, false, false);
            }
            catch (System.Exception ex)
            {
                NavigationManager.NavigateTo("/", false, false);
            }
        }

        /// <summary>
        /// The flag lives in the shared State, so it drives the column widths, the toggle icon and
        /// its label.
        /// </summary>
        private void WizardStepsCollapsed()
        {
            State.WizardStepsCollapsed = !State.WizardStepsCollapsed;
        }

        /// <summary>
        /// The sequence numbers are fixed literals that Blazor uses to diff renders, so they must
        /// stay constant and unique when elements are added. The heading block appears only after a
        /// wizard description has loaded. Collapsing switches the columns from 4 and 8 to 1 and 11.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (descriptionWizard != "")
            {
                builder.OpenComponent<PageTitle>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, Model.Name)));
                builder.CloseComponent();

                // tabindex -1 and the id titleWizard make the heading the focus target of
                // OnAfterRenderAsync.
                builder.OpenElement(3, "h1");
                builder.AddAttribute(4, "tabindex", "-1");
                builder.AddAttribute(5, "id", "titleWizard");
                builder.AddContent(6, Model.Name);
                builder.CloseElement();

                builder.OpenElement(7, "span");
                builder.AddContent(8, descriptionWizard);
                builder.CloseElement();
                builder.AddMarkupContent(9, "<p></p>");

                builder.OpenComponent<MMStepDescriptor>(10);
                builder.AddAttribute(11, "NodeType", Model.Name);
                builder.AddAttribute(12, "ProcessName", State?.CurrentProcessName);
                builder.AddAttribute(13, "StepName", State?.CurrentStepName);
                builder.CloseComponent();
                builder.AddMarkupContent(14, "<p></p>");
            }
            builder.AddMarkupContent(15, "<br>");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "row");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", State.WizardStepsCollapsed ? "col-1" : "col-4");
            builder.AddAttribute(20, "id", "generalContainer");
            // The collapse toggle appears only once a wizard has produced its steps.
            if (steps != null)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "style", "margin-left: 1.2rem;margin-bottom: 1px;");
                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "id", "toggleButton");
                builder.AddAttribute(25, "class", "mm-button--secondary");
                builder.AddEventPreventDefaultAttribute(26, "onclick", true);
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WizardStepsCollapsed));
                builder.AddAttribute(28, "aria-label", State.WizardStepsCollapsed
                    ? Localizer["Expand Method Wizard Steps"].Value
                    : Localizer["Collapse Method Wizard Steps"].Value);
                builder.OpenElement(29, "i");
                builder.AddAttribute(30, "id", "toggleIcon");
                builder.AddAttribute(31, "class", State.WizardStepsCollapsed ? "fas fa-chevron-right" : "fas fa-chevron-left");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "id", "stepsWizardContainer");
            builder.OpenComponent<MethodWizardSteps>(34);
            builder.AddAttribute(35, "CurrentIndex", (int?)currentIndex);
            builder.AddAttribute(36, "Steps", steps);
            builder.AddAttribute(37, "XmlWizard", Wizard.XmlConfig);
            builder.AddAttribute(38, "NodeType", Model.Name);
            builder.AddAttribute(39, "OnStepSelected", EventCallback.Factory.Create<int>(this, StepSelected));
            builder.AddAttribute(40, "Wizard", Wizard);
            builder.AddAttribute(41, "CurrentKey", currentKey);
            builder.AddAttribute(42, "State", State);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", State.WizardStepsCollapsed ? "col-11" : "col-8");
            builder.AddAttribute(45, "id", "containerMethodControlsManager");
            // The step's controls render only once a step key is set and the user's full name is
            // known.
            if (currentKey != "" && State.UserInfo.FullName is not null)
            {
                builder.OpenComponent<MMMethodControlsManager>(46);
                builder.AddAttribute(47, "IsWizard", true);
                builder.AddAttribute(48, "LoadByKey", true);
                builder.AddAttribute(49, "Key", currentKey);
                builder.AddAttribute(50, "NodeId", NodeOid);
                builder.AddAttribute(51, "ContextIdentity", State.CurrentContext.Identity);
                // The controls manager reports the model, whether to move forward and whether it
                // is the end step, unpacked here into OnStepSave.
                builder.AddAttribute(52, "OnWizardClickSave", EventCallback.Factory.Create<(MethodVM, bool, bool)>(this,
                    saveArgs => OnStepSave(saveArgs.Item1, saveArgs.Item2, saveArgs.Item3)));
                builder.AddAttribute(53, "OnWizardClickPrevius", EventCallback.Factory.Create<MethodVM>(this,
                    previousModel => OnPreviusClic(previousModel)));
                builder.AddAttribute(54, "OnWizardClickCancel", EventCallback.Factory.Create(this, OnWizardCancel));
                builder.AddAttribute(55, "ContextXpath", State.CurrentContext.XPath);
                builder.AddAttribute(56, "RegionKey", State.CurrentContext.RegionKey);
                builder.AddAttribute(57, "SectionKey", State.CurrentContext.SectionKey);
                builder.AddAttribute(58, "IsWizardFirstStep", IsFirstStep);
                builder.AddAttribute(59, "IsWizardEndStep", IsEndStep);
                builder.AddAttribute(60, "CurrentIndexWizard", currentIndex);
                builder.AddAttribute(61, "WizardState", Wizard);
                builder.AddAttribute(62, "WizardDisplayKey", WizardDisplayKey);
                builder.AddAttribute(63, "AddtoBreadcrum", false);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

    } //END MethodWizard Class
}
