/*
 * Renders the confirmation text shown before a workflow action on one or more tasks, choosing the
 * wording and which selector child components appear from the direction and from how many tasks,
 * target steps and target queues were passed. OnInitialized caches the three counts and, when
 * there is exactly one step or one queue, writes that choice into the injected shared state so the
 * user need not pick it. OnParametersSet refreshes only the queue count. BuildRenderTree
 * dispatches on WorkflowDirection to one of four builders, which share helpers for highlighted
 * text, the task list and the two selectors. A step picked in the steps selector reaches the
 * parent's ChangeTargetQueues callback through OnChangeTargetQueues.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

using Metis.Domain.Common;
using Metis.WebUI.Shared.MyTasks;
using SharedUI.Helpers;
using SharedUI.Localization;

namespace SharedUI.Shared.Workflow
{
    public class WorkflowDescriptions : ComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute to every element this component emits, so styles keyed on
        /// that attribute apply to them.
        /// </summary>
        private const string CssScope = "b-0zidrg1fk6";
        private const string Nbsp = "\u00A0";
        private const string HighlightStyle = "color:green;";
        private const string TopMarginStyle = "margin-top: 1rem !important;";

        /// <summary>
        /// Shared state that receives the preselected step and queue; read elsewhere, only written
        /// here.
        /// </summary>
        [Inject] private MMAppState State { get; set; }
        /// <summary>
        /// Compared against the literals "Done", "Send Back" and "Reassign"; any other value
        /// renders an empty row div.
        /// </summary>
        [Parameter] public string WorkflowDirection { get; set; }
        [Parameter] public List<TargetStep>? Steps { get; set; }
        [Parameter] public List<StepQueue>? StepQueues { get; set; } = null;
        [Parameter] public List<TaskDto>? Tasks { get; set; } = null;
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; }= null;
        [Parameter]
        public EventCallback<string> ChangeTargetQueues { get; set; }
        
        /// <summary>
        /// Word spliced into localization keys: "next" for "Done", "previous" for every other
        /// direction, including "Reassign", whose text never uses it.
        /// </summary>
        public string _action { get; set; }

        /// <summary>
        /// Null when the matching list is null. The lifted comparisons in the builders then are all
        /// false, so a null list behaves like a count that matches no branch.
        /// </summary>
        public int? _countSteps { get; set; }
        public int? _countQueues { get; set; }
        public int? _countTasks { get; set; }
        
        protected override void OnInitialized()
        {
            // Set once, so a later change of WorkflowDirection keeps the first wording.
            _action = WorkflowDirection == "Done" ? "next" : "previous";

            _countSteps = Steps?.Count;
            _countQueues = StepQueues?.Count;
            _countTasks = Tasks?.Count;

            // With a single candidate step no choice is needed, so it becomes the target at once
            // and any earlier step comment is cleared. The count of 1 also guarantees that First()
            // finds an element.
            if (_countSteps == 1)
            {
                State.StepComment = string.Empty;
                State.TargetQueueKey = Steps?.First().StepKey;
                State.StateChanged();
            }

            // Likewise a single queue is preselected; this runs after the step block, so both can
            // be set in one pass.
            if (_countQueues == 1)
            {
                State.TargetQueueId = StepQueues.First().QueueOid;
                State.StateChanged();
            }
        }
        
        /// <summary>
        /// Only the queue count is refreshed when parameters change. The step and task counts stay
        /// as they were in OnInitialized, so a new Steps or Tasks list from the parent does not
        /// change which branch renders. A single queue that arrives after a step choice becomes
        /// the target, as no selector is shown for it.
        /// </summary>
        protected override void OnParametersSet()
        {
            _countQueues = StepQueues?.Count;
            if (_countQueues == 1)
                State.TargetQueueId = StepQueues.First().QueueOid;
        }
    
        /// <summary>
        /// Forwards the chosen step key to the parent, which may answer with a new StepQueues list,
        /// then asks this component to re-render so the queue-dependent branches are re-evaluated.
        /// </summary>
        private void OnChangeTargetQueues(string stepKey)
        {
            ChangeTargetQueues.InvokeAsync(stepKey);
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With no tasks nothing at all is emitted, not even the row div.
            if (Tasks == null || Tasks.Count == 0)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, CssScope);

            // Each builder gets its own sequence number, so a change of branch between renders
            // makes the diff replace the content rather than patch it in place. If the task count
            // is 0 or null, only the empty row div remains.
            switch (WorkflowDirection)
            {
                case "Reassign":
                    if (_countTasks == 1)
                    {
                        BuildReassignSingleTask(builder, 3);
                    }
                    else if (_countTasks > 1)
                    {
                        BuildReassignMultipleTasks(builder, 4);
                    }
                    break;
                // "Send Back" and "Done" share one layout; only the _action word in the texts
                // differs.
                case "Send Back":
                case "Done":
                    if (_countTasks == 1)
                    {
                        BuildMoveSingleTask(builder, 5);
                    }
                    else if (_countTasks > 1)
                    {
                        BuildMoveMultipleTasks(builder, 6);
                    }
                    break;
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Returns the localized text for the key. Because some keys are built by concatenation,
        /// each _action value yields a distinct key, e.g. "Select the next step in the process you
        /// want to send the task to:".
        /// </summary>
        private string Localize(string key)
        {
            return Localizer[key];
        }

        /// <summary>
        /// A region gives the helper its own sequence-number space, so numbering inside can restart
        /// at 0 without clashing with the caller. With zero queues neither branch matches and the
        /// region stays empty.
        /// </summary>
        private void BuildReassignSingleTask(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            // One queue: no selector; the recipient's name is stated directly.
            if (_countQueues == 1)
            {
                builder.OpenElement(0, "p");
                builder.AddAttribute(1, CssScope);
                builder.AddContent(2, Localize("Click OK to finish your work on"));
                builder.AddContent(3, Nbsp);
                AddHighlighted(builder, 4, Tasks.First().Title);
                builder.AddContent(5, Nbsp);
                builder.AddContent(6, Localize("and reassign.The selected task will be reassign to the user:"));
                builder.AddContent(7, Nbsp);
                AddHighlighted(builder, 8, StepQueues.First().UserName);
                builder.CloseElement();
            }
            else if (_countQueues > 1)
            {
                // Several queues: the prompt names the task, the selector lets the user pick the
                // recipient, and the closing line refers to that choice.
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, CssScope);
                builder.AddContent(12, Localize("Select the user who will be reassign responsability the task:"));
                builder.AddContent(13, Nbsp);
                AddHighlighted(builder, 14, Tasks.First().Title);
                builder.CloseElement();

                // Reassign passes the direction to the queue selector; the move builders do not.
                AddStepQueuesSelector(builder, 15, true);

                builder.OpenElement(16, "p");
                builder.AddAttribute(17, CssScope);
                builder.AddContent(18, Localize("Click OK to finish your work on"));
                builder.AddContent(19, Nbsp);
                AddHighlighted(builder, 20, Tasks.First().Title);
                builder.AddContent(21, Nbsp);
                builder.AddContent(22, Localize("and reassign the task to the selected user."));
                builder.CloseElement();
            }

            builder.CloseRegion();
        }

        /// <summary>
        /// Lists every task title first, then the same one-queue or several-queues split as the
        /// single-task case, with plural wording.
        /// </summary>
        private void BuildReassignMultipleTasks(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            AddTaskList(builder, 0, "You are reassign the tasks:");

            if (_countQueues == 1)
            {
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, "style", TopMarginStyle);
                builder.AddAttribute(12, CssScope);
                builder.AddContent(13, Localize("Click OK to finish your work on tasks and reassign. The selected tasks will be reassign to the user:"));
                builder.AddContent(14, Nbsp);
                AddHighlighted(builder, 15, StepQueues.First().UserName);
                builder.CloseElement();
            }
            else if (_countQueues > 1)
            {
                builder.OpenElement(20, "p");
                builder.AddAttribute(21, "style", TopMarginStyle);
                builder.AddAttribute(22, CssScope);
                builder.AddContent(23, Localize("Select the user who will be reassign responsability the tasks:"));
                builder.CloseElement();

                AddStepQueuesSelector(builder, 24, true);

                builder.OpenElement(25, "p");
                builder.AddAttribute(26, "style", TopMarginStyle);
                builder.AddAttribute(27, CssScope);
                builder.AddContent(28, Localize("Click OK to finish your work on tasks and reassign to the selected user."));
                builder.CloseElement();
            }

            builder.CloseRegion();
        }

        /// <summary>
        /// Picks one of five layouts from the step and queue counts. For example, 3 steps and 1
        /// queue take the second branch: a steps selector, then a line naming the lone queue's
        /// user. Combinations not covered, such as 1 step with 0 queues, leave the region empty.
        /// </summary>
        private void BuildMoveSingleTask(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            // Both choices are open: the steps selector comes first, then the queue selector,
            // whose list may change after a step is picked.
            if (_countSteps > 1 && _countQueues > 1)
            {
                builder.OpenElement(0, "p");
                builder.AddAttribute(1, CssScope);
                builder.AddContent(2, Localize("Select the " + _action + " step in the process you want to send the task to:"));
                builder.CloseElement();

                AddStepsSelector(builder, 3);

                builder.OpenElement(4, "p");
                builder.AddAttribute(5, "style", TopMarginStyle);
                builder.AddAttribute(6, CssScope);
                builder.AddContent(7, Localize("Select the user who should receive the task:"));
                builder.CloseElement();

                AddStepQueuesSelector(builder, 8, false);

                builder.OpenElement(9, "p");
                builder.AddAttribute(10, CssScope);
                builder.AddContent(11, Localize("Click OK to finish your work on"));
                builder.AddContent(12, Nbsp);
                AddHighlighted(builder, 13, Tasks.First().Title);
                builder.AddContent(14, Nbsp);
                builder.AddContent(15, Localize("and move it to the " + _action + " step of the process."));
                builder.CloseElement();
            }
            else if (_countSteps > 1 && _countQueues == 1)
            {
                builder.OpenElement(20, "p");
                builder.AddAttribute(21, CssScope);
                builder.AddContent(22, Localize("Select the " + _action + " step in the process you want to send the task to:"));
                builder.CloseElement();

                AddStepsSelector(builder, 23);

                builder.OpenElement(24, "p");
                builder.AddAttribute(25, CssScope);
                builder.AddContent(26, Localize("Click OK to finish your work on"));
                builder.AddContent(27, Nbsp);
                AddHighlighted(builder, 28, Tasks.First().Title);
                builder.AddContent(29, Nbsp);
                builder.AddContent(30, Localize("and send to the select step. The selected task will be sent to the user:"));
                builder.AddContent(31, Nbsp);
                AddHighlighted(builder, 32, StepQueues.First().UserName);
                builder.AddContent(33, ".");
                builder.CloseElement();
            }
            else if (_countSteps == 1 && _countQueues == 1)
            {
                builder.OpenElement(40, "p");
                builder.AddAttribute(41, CssScope);
                builder.AddContent(42, Localize("Click OK to finish your work on"));
                builder.AddContent(43, Nbsp);
                AddHighlighted(builder, 44, Tasks.First().Title);
                builder.AddContent(45, Nbsp);
                builder.AddContent(46, Localize("and move it to the " + _action + " step of the process:"));
                builder.AddContent(47, Nbsp);
                AddHighlighted(builder, 48, Steps?.First().Name);
                builder.AddContent(49, "." + Nbsp);
                builder.AddContent(50, Localize("The selected task will be sent to the user:"));
                builder.AddContent(51, Nbsp);
                AddHighlighted(builder, 52, StepQueues.First().UserName);
                builder.AddContent(53, ".");
                builder.CloseElement();

                AddStepsSelector(builder, 54);
            }
            else if (_countSteps == 1 && _countQueues > 1)
            {
                builder.OpenElement(60, "p");
                builder.AddAttribute(61, CssScope);
                builder.AddContent(62, Localize("Select the user who should receive the task in the " + _action + " step of the process:"));
                builder.AddContent(63, Nbsp);
                AddHighlighted(builder, 64, Steps?.First().Name);
                builder.CloseElement();

                AddStepQueuesSelector(builder, 65, false);
                AddStepsSelector(builder, 66);

                builder.OpenElement(67, "p");
                builder.AddAttribute(68, CssScope);
                builder.AddContent(69, Localize("Click OK to finish your work on"));
                builder.AddContent(70, Nbsp);
                AddHighlighted(builder, 71, Tasks.First().Title);
                builder.AddContent(72, Nbsp);
                builder.AddContent(73, Localize("and move it to the " + _action + " step of the process."));
                builder.CloseElement();
            }
            else if (_countSteps > 1 && _countQueues == 0)
            {
                builder.OpenElement(80, "p");
                builder.AddAttribute(81, CssScope);
                builder.AddContent(82, Localize("Select the " + _action + " step in the process you want to send the task to:"));
                builder.CloseElement();

                AddStepsSelector(builder, 83);
            }

            builder.CloseRegion();
        }

        /// <summary>
        /// Same count combinations as the single-task builder, minus the closing sentence in some
        /// branches and with the task list on top. The first branch here is 1 step with 1 queue,
        /// and the sequence numbers differ from the single-task builder's.
        /// </summary>
        private void BuildMoveMultipleTasks(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            AddTaskList(builder, 0, "You are working on tasks:");

            if (_countSteps == 1 && _countQueues == 1)
            {
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, "style", TopMarginStyle);
                builder.AddAttribute(12, CssScope);
                builder.AddContent(13, Localize("Click OK to finish your work on tasks and move it to the " + _action + " step of the process:"));
                builder.AddContent(14, Nbsp);
                AddHighlighted(builder, 15, Steps?.First().Name);
                builder.AddContent(16, "." + Nbsp);
                builder.AddContent(17, Localize("The selected tasks will be sent to the user:"));
                builder.AddContent(18, Nbsp);
                AddHighlighted(builder, 19, StepQueues.First().UserName);
                builder.AddContent(20, ".");
                builder.CloseElement();

                AddStepsSelector(builder, 21);
            }
            else if (_countSteps == 1 && _countQueues > 1)
            {
                builder.OpenElement(30, "p");
                builder.AddAttribute(31, CssScope);
                builder.AddContent(32, Localize("Select the user who should receive the tasks in the " + _action + " step of the process:"));
                builder.AddContent(33, Nbsp);
                AddHighlighted(builder, 34, Steps?.First().Name);
                builder.CloseElement();

                AddStepQueuesSelector(builder, 35, false);
                AddStepsSelector(builder, 36);
            }
            else if (_countSteps > 1 && _countQueues > 1)
            {
                builder.OpenElement(40, "p");
                builder.AddAttribute(41, "style", TopMarginStyle);
                builder.AddAttribute(42, CssScope);
                builder.AddContent(43, Localize("Select the " + _action + " step in the process you want to send the tasks to:"));
                builder.CloseElement();

                AddStepsSelector(builder, 44);

                builder.OpenElement(45, "p");
                builder.AddAttribute(46, "style", TopMarginStyle);
                builder.AddAttribute(47, CssScope);
                builder.AddContent(48, Localize("Select the user who should receive the tasks:"));
                builder.CloseElement();

                AddStepQueuesSelector(builder, 49, false);

                builder.OpenElement(50, "p");
                builder.AddAttribute(51, CssScope);
                builder.AddContent(52, Localize("Click OK to finish your work on tasks and send to the select step and user."));
                builder.CloseElement();
            }
            else if (_countSteps > 1 && _countQueues == 1)
            {
                builder.OpenElement(60, "p");
                builder.AddAttribute(61, "style", TopMarginStyle);
                builder.AddAttribute(62, CssScope);
                builder.AddContent(63, Localize("Select the " + _action + " step in the process you want to send the tasks to:"));
                builder.CloseElement();

                AddStepsSelector(builder, 64);

                builder.OpenElement(65, "p");
                builder.AddAttribute(66, CssScope);
                builder.AddContent(67, Localize("Click OK to finish your work on tasks and send to the select step. The selected tasks will be sent to the user:"));
                builder.AddContent(68, Nbsp);
                AddHighlighted(builder, 69, StepQueues.First().UserName);
                builder.AddContent(70, ".");
                builder.CloseElement();
            }
            else if (_countSteps > 1 && _countQueues == 0)
            {
                builder.OpenElement(80, "p");
                builder.AddAttribute(81, CssScope);
                // This branch keeps the singular "task" wording even though several tasks are
                // listed.
                builder.AddContent(82, Localize("Select the " + _action + " step in the process you want to send the task to:"));
                builder.CloseElement();

                AddStepsSelector(builder, 83);
            }

            builder.CloseRegion();
        }

        /// <summary>
        /// headingKey is a localization key, not display text. Every list item reuses the same
        /// sequence numbers, so on re-render the items are matched by position.
        /// </summary>
        private void AddTaskList(RenderTreeBuilder builder, int sequence, string headingKey)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "span");
            builder.AddAttribute(1, CssScope);
            builder.AddContent(2, Localize(headingKey));
            builder.CloseElement();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "description");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "ul");
            builder.AddAttribute(7, CssScope);
            // Tasks is non-null here because BuildRenderTree returns early on a null or empty
            // list.
            foreach (var task in Tasks)
            {
                builder.OpenElement(8, "li");
                builder.AddAttribute(9, "class", "col-12");
                builder.AddAttribute(10, "style", "color:green;margin-bottom: 0;");
                builder.AddAttribute(11, CssScope);
                builder.AddContent(12, task.Title);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps the text in an anchor without href, styled green. A null text, as from
        /// Steps?.First().Name, leaves the anchor empty.
        /// </summary>
        private void AddHighlighted(RenderTreeBuilder builder, int sequence, string? text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "style", HighlightStyle);
            builder.AddAttribute(2, CssScope);
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The callback is created with this component as receiver, so invoking it routes through
        /// OnChangeTargetQueues. All four lists and the direction are passed as they are at render
        /// time.
        /// </summary>
        private void AddStepsSelector(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<WorkflowStepsSelector>(0);
            builder.AddAttribute(1, "ChangeTargetQueues", EventCallback.Factory.Create<string>(this, OnChangeTargetQueues));
            builder.AddAttribute(2, "Steps", Steps);
            builder.AddAttribute(3, "StepQueues", StepQueues);
            builder.AddAttribute(4, "WorkflowDirection", WorkflowDirection);
            builder.AddAttribute(5, "Tasks", Tasks);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// When passDirection is false, sequence 2 is skipped rather than renumbered. Fixed numbers
        /// keep each attribute's identity stable across renders, and the child's WorkflowDirection
        /// keeps whatever value it has by default.
        /// </summary>
        private void AddStepQueuesSelector(RenderTreeBuilder builder, int sequence, bool passDirection)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<WorkflowStepQueuesSelector>(0);
            builder.AddAttribute(1, "StepQueues", StepQueues);
            if (passDirection)
            {
                builder.AddAttribute(2, "WorkflowDirection", WorkflowDirection);
            }
            builder.AddAttribute(3, "Tasks", Tasks);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
