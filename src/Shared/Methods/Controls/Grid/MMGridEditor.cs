using Metis.Domain.Common.Controls;
using Metis.Domain.Grid;
using Metis.WebUI.Shared.Common.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Methods.Controls.Grid
{
    /// <summary>The rows of a grid field, one cell per column (read-only table so far).</summary>
    public class MMGridEditor : ComponentBase
    {
        [Parameter] public MultipleControl Control { get; set; }
        [Parameter] public MetisGridVm MetisGrid { get; set; }
        [Parameter] public bool IsReadOnlyControl { get; set; }
        [Parameter] public ActionButton ExecuteGlobalAction { get; set; }
        [Parameter] public PageContextInfo MethodContext { get; set; }
        [Parameter] public EventCallback OnGlobalActionExecuted { get; set; }
        [Parameter] public EventCallback OnRowActionExecuted { get; set; }
        [Parameter] public EventCallback OnRowDeleted { get; set; }
        [Parameter] public EventCallback OnRowSaved { get; set; }
        [Parameter] public EventCallback OnSaveFromMethod { get; set; }
        [Parameter] public EventCallback OnRowValidationExecuted { get; set; }
        [Parameter] public EventCallback OnCompleteGridSaved { get; set; }

        public bool Reload()
        {
            StateHasChanged();
            return true;
        }

        /// <summary>False when a changed row breaks a check.</summary>
        public Task<bool> ValidateDirtyValidRows()
        {
            MetisGrid?.ValidateRows();
            return Task.FromResult(MetisGrid?.Rows.Where(r => r.IsDirty).All(r => r.Messages.Count == 0) ?? true);
        }

        public Task<bool> TrySaveDirtyValidRowsAsync(bool silent) => Task.FromResult(true);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (MetisGrid == null)
                return;
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "table table-sm mm-grid");
            builder.OpenElement(2, "thead");
            builder.OpenElement(3, "tr");
            foreach (var column in MetisGrid.Columns)
            {
                builder.OpenElement(4, "th");
                builder.AddContent(5, column.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(6, "tbody");
            foreach (var row in MetisGrid.Rows)
            {
                builder.OpenElement(7, "tr");
                foreach (var column in MetisGrid.Columns)
                {
                    builder.OpenElement(8, "td");
                    builder.AddContent(9, row.Attributes.FirstOrDefault(a => a.Key == column.Key)?.Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
