/*
 * Shows a combo box of step queues and records the chosen queue's QueueOid in the shared app state
 * as TargetQueueId. A selection sets both the state and the local value, then calls
 * State.StateChanged. Clearing the box resets TargetQueueId to 0 and the value to null. When new
 * parameters arrive, OnParametersSet drops a value that no longer matches any queue.
 */
using Metis.Domain.Common;
using Metis.WebUI.Shared.MyTasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Syncfusion.Blazor.DropDowns;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace SharedUI.Shared.Workflow
{
    public class WorkflowStepQueuesSelector : ComponentBase
    {
        [Inject] private Helpers.MMAppState State { get; set; }
        [Parameter] public List<StepQueue> StepQueues { get; set; } = new List<StepQueue>();
        [Parameter] public List<TaskDto> Tasks { get; set; } = null;
        [Parameter] public string WorkflowDirection { get; set; }
        [Inject] private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;
        [Inject] private IJSRuntime js { get; set; } = null!;

        /// <summary>
        /// Starts at 0. Unless some queue has QueueOid 0, the first OnParametersSet with a non-null
        /// list sets it to null and TargetQueueId to 0.
        /// </summary>
        public int? ComboBoxValue = 0;

        /// <summary>
        /// When the queue list changes, a value missing from the new list is cleared, together with
        /// the target in shared state, so neither the box nor OK keeps a stale queue. A null list
        /// leaves the value untouched.
        /// </summary>
        protected override void OnParametersSet()
        {
            // If the Queues is cleaned, also it is needed to clean the current value, because it is not valid anymore.
            if ((StepQueues != null) && (!StepQueues.Any(q => q.QueueOid == ComboBoxValue)))
            {
                ComboBoxValue = null;
                State.TargetQueueId = 0;
            }
        }
        /// <summary>
        /// Holds the UserName of the last chosen queue; it is not reset when the box is cleared.
        /// </summary>
        public string ChangeValue { get; set; } = "";

        /// <summary>
        /// Called from the ComboBoxEvents ValueChange hook. For a picked item with QueueOid 12,
        /// TargetQueueId and ComboBoxValue both become 12 and State.StateChanged runs.
        /// </summary>
        public void OnChange(ChangeEventArgs<int?, StepQueue> args)
        {
            if (args.ItemData != null)
            {
                ChangeValue = args.ItemData.UserName;
                State.TargetQueueId = args.ItemData.QueueOid;
                State.StateChanged();
                ComboBoxValue = State.TargetQueueId;
            }
            // A null ItemData means the selection was cleared.
            if (args.ItemData == null)
            {
                State.TargetQueueId = 0;
                State.StateChanged();
                ComboBoxValue = null;
            }

        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "control-section sb-property-border");
            builder.AddAttribute(4, "style", "width: 100%;");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "control-wrapper");
            builder.OpenComponent<SfComboBox<int?, StepQueue>>(7);
            builder.AddAttribute(8, "PopupHeight", "230px");
            builder.AddAttribute(9, "Placeholder", (string)Localizer["-- Select the User --"]);
            builder.AddAttribute(10, "DataSource", StepQueues);
            builder.AddAttribute(11, "style", "font-size: 1rem !important;");
            builder.AddAttribute(12, "Value", ComboBoxValue);
            // ValueChanged and ValueExpression complete a two-way binding of the box to
            // ComboBoxValue, alongside the ValueChange event.
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<int?>(this, (int? value) => ComboBoxValue = value));
            builder.AddAttribute(14, "ValueExpression", (Expression<Func<int?>>)(() => ComboBoxValue));
            // The child content attaches the change handler and maps each item's UserName to its
            // display text and its QueueOid to its value, which matches the int? value type.
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(child =>
            {
                child.OpenComponent<ComboBoxEvents<int?, StepQueue>>(16);
                child.AddAttribute(17, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<int?, StepQueue>>(this, OnChange));
                child.CloseComponent();
                child.OpenComponent<ComboBoxFieldSettings>(18);
                child.AddAttribute(19, "Text", "UserName");
                child.AddAttribute(20, "Value", "QueueOid");
                child.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
