/*
 * Lets the user pick the target step of a workflow transition and, when that step requires it,
 * enter a comment. The chosen StepKey goes into State.TargetQueueKey and the comment into
 * State.StepComment, each followed by State.StateChanged. Once a step is chosen,
 * ChangeTargetQueues receives its key. OnParametersSet restores the selection from
 * State.TargetQueueKey when a step list is supplied. The combo box appears only with two or more
 * steps, a warning with none, and the comment box whenever the current step has CommentRequired
 * set.
 */
using Metis.Domain.Common;
using Metis.WebUI.Shared.MyTasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Syncfusion.Blazor.DropDowns;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace SharedUI.Shared.Workflow
{
    public class WorkflowStepsSelector : ComponentBase
    {
        [Inject] public HttpClient Http { get; set; } = null!;
        [Inject] private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;
        [Inject] private Helpers.MMAppState State { get; set; } = null!;
        [Inject] private IJSRuntime js { get; set; } = null!;

        /// <summary>
        /// Controls whether the comment textarea is rendered; it is true only when the current
        /// step's CommentRequired is true.
        /// </summary>
        bool ShowTextBox { get; set; } = false;

        [Parameter] public List<TargetStep>? Steps { get; set; } = null;

        [Parameter] public EventCallback<string> ChangeTargetQueues { get; set; }

        [Parameter] public string WorkflowDirection { get; set; } = string.Empty;

        [Parameter] public List<TaskDto> Tasks { get; set; } = null;

        [Parameter] public List<StepQueue> StepQueues { get; set; } = new List<StepQueue>();

        /// <summary>
        /// Bound to the combo box value.
        /// </summary>
        public string ComboBoxValue = "";

        /// <summary>
        /// With a null or empty list nothing is restored, and earlier values stay as they were.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (Steps == null || Steps.Count <= 0)
            {
                return;
            }

            // A stored key with no matching step leaves ComboBoxValue unchanged but hides the
            // comment box.
            if (State.TargetQueueKey != null && State.TargetQueueKey != "")
            {
                // Find returns the first step whose StepKey equals the stored key, or null if none
                // does.
                TargetStep Step = Steps?.Find(t => t.StepKey == State.TargetQueueKey);

                if (Step != null)
                    ComboBoxValue = Step.Name;

                ShowTextBox = Step != null? Step.CommentRequired : false;
            }
        }

        /// <summary>
        /// Holds the Name of the last picked step; it is not cleared when the box is cleared.
        /// </summary>
        public string ChangeValue { get; set; } = "";

        /// <summary>
        /// Handles the combo box's ValueChange event; a null ItemData means the box was cleared.
        /// </summary>
        public async Task OnChange(ChangeEventArgs<string, TargetStep> args)
        {
            if (args.ItemData != null)
            {
                ChangeValue = args.ItemData.Name;

                string stepKey = args.ItemData.StepKey;
                // The step is looked up again in Steps by its key, so CommentRequired comes from
                // the list entry.
                var StepSelected = Steps.Find(t => t.StepKey == stepKey);

                ShowTextBox = StepSelected != null ? StepSelected.CommentRequired : false;
                // The comment, and the text in its box, is cleared on every change, so text typed
                // for one step is never kept for another step.
                State.StepComment = comment = string.Empty;

                // State is updated and announced before the parent is notified, so a
                // ChangeTargetQueues handler already sees the new TargetQueueKey.
                State.TargetQueueKey = stepKey;
                State.StateChanged();

              await ChangeTargetQueues.InvokeAsync(stepKey); 
            }
            else
            {
                // Clearing the box hides the comment box and empties both the comment and the
                // target key.
                ShowTextBox = false;
                State.StepComment = comment = string.Empty;
                State.TargetQueueKey = string.Empty;
                State.StateChanged();
            }
        }

        /// <summary>
        /// Text of the comment textarea, kept current by its onchange binding. It reaches
        /// State.StepComment only through SaveComment, or as an empty string when OnChange clears
        /// it.
        /// </summary>
        string comment = string.Empty;
        /// <summary>
        /// Runs on blur of the textarea, copying the bound text into shared state and announcing
        /// the change.
        /// </summary>
        private void SaveComment(FocusEventArgs args)
        {

            State.StepComment = comment;
            State.StateChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            // Exactly one step renders neither the warning nor the combo box; only the comment box
            // can appear.
            if (Steps == null || Steps.Count == 0)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "alert alert-warning");
                builder.AddAttribute(4, "role", "alert");
                builder.AddAttribute(5, "style", "display:inline");
                builder.AddContent(6, (string)Localizer["No steps available!"]);
                builder.CloseElement();
            }
            else if (Steps.Count > 1)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "control-section sb-property-border");
                builder.AddAttribute(9, "style", "width: 100%;");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "control-wrapper");
                builder.OpenComponent<SfComboBox<string, TargetStep>>(12);
                builder.AddAttribute(13, "PopupHeight", "230px");
                builder.AddAttribute(14, "Placeholder", (string)Localizer["-- Select the Step --"]);
                builder.AddAttribute(15, "DataSource", Steps);
                builder.AddAttribute(16, "style", "font-size: 1rem !important;");
                builder.AddAttribute(17, "Value", ComboBoxValue);
                builder.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ComboBoxValue = value));
                builder.AddAttribute(19, "ValueExpression", (Expression<Func<string>>)(() => ComboBoxValue));
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(child =>
                {
                    // Attaches OnChange and maps each step's Name to its display text and its
                    // StepKey to its value.
                    child.OpenComponent<ComboBoxEvents<string, TargetStep>>(21);
                    child.AddAttribute(22, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<string, TargetStep>>(this, OnChange));
                    child.CloseComponent();
                    child.OpenComponent<ComboBoxFieldSettings>(23);
                    child.AddAttribute(24, "Text", "Name");
                    child.AddAttribute(25, "Value", "StepKey");
                    child.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Rendered outside the step branches, so it can show with a single step too when
            // ShowTextBox is set.
            if (ShowTextBox)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "row");
                builder.OpenElement(28, "p");
                builder.AddAttribute(29, "style", "margin-top: 1rem !important;");
                builder.AddContent(30, (string)Localizer["Comment is required"]);
                builder.CloseElement();
                builder.OpenElement(31, "textarea");
                builder.AddAttribute(32, "class", "form-control");
                builder.AddAttribute(33, "rows", "3");
                builder.AddAttribute(34, "placeholder", (string)Localizer["Put a comment (máx 1000 characters)."]);
                builder.AddAttribute(35, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, SaveComment));
                builder.AddAttribute(36, "value", BindConverter.FormatValue(comment));
                // onchange keeps comment matched to the textarea, and SetUpdatesAttributeName lets
                // the renderer keep the DOM value in step with it.
                builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => comment = value, comment));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
