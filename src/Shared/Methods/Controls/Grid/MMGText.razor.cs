/*
 * Renders an editable text cell for a grid row as a hand-built render tree. The editor is an
 * input, or a textarea when LargeText is set, wrapped in spans that carry the cell's validation
 * style, with a character-count label when the cell is editable. OnInitialized chooses the
 * starting text, sets a default maximum length and seeds the cell's edited value. Each keystroke
 * writes the text into the shared CeldValue, marks it dirty when it differs from the original and
 * notifies the grid validator's row callback. Blur reruns the required and length checks and
 * re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Inputs;
using Metis.Domain.Grid;
using SharedUI.Localization;
using SharedUI.Shared.Methods.Controls.Common;

namespace SharedUI.Shared.Methods.Controls.Grid
{
    public class MMGText : ComponentBase
    {
        #region variables
        [Inject] IStringLocalizer<Resources> Localizer { get; set; } = null!;
        [Parameter] public string? PlaceHolder { get; set; }
        private string? Valor { get; set; }
        [Parameter] public CeldValue? Celda { get; set; }
        [Parameter] public string? ControlId { get; set; }
        [Parameter] public string? DescribedBy { get; set; }
        [Parameter] public string? BindingValue { get; set; }
        [Parameter] public MGridValidator? GridValidator { get; set; }
        [Parameter] public bool IsRecovered { get; set; } 
        /// <summary>
        /// Starts as an empty callback, so invoking it does nothing until OnInitialized copies the
        /// grid validator's row callback into it.
        /// </summary>
        private EventCallback<CeldValue> OnBlurValidation { get; set; } = new();
        [Parameter] public MetisColumn? RowColumn { get; set; }
        [Parameter] public bool ReadOnly { get; set; } = false;
        [Parameter] public bool LargeText { get; set; } = false;
        private string csValidation = "";
        private Dictionary<string, object>? Atributos;
        #endregion

        #region markup

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Celda must be set by the parent, since it is dereferenced without a null check.
            string validationStyle = Celda!.GetValidationStyle();

            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", validationStyle);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mm-form-floating");

            // The input branch uses sequence numbers 4 to 31 and the textarea branch 40 to 70, so
            // the diff never matches elements from different branches. AddFieldAttributes uses its
            // base plus 0 to 13 (7 to 20, or 43 to 56), staying below the fixed numbers that
            // follow.
            if (!LargeText)
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "e-input-group e-control-container e-control-wrapper e-valid-input " + Celda.GetValidationStyle());

                builder.OpenElement(6, "input");
                AddFieldAttributes(builder, 7);
                builder.AddAttribute(30, "value", BindConverter.FormatValue(Valor));
                // The change binder only updates Valor. The cell itself is updated by the oninput
                // handler, and SetUpdatesAttributeName ties this event to the value attribute.
                builder.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => Valor = value, Valor));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "e-input-group e-control-container e-control-wrapper e-valid-input " + Celda.GetValidationStyle());

                builder.OpenElement(42, "textarea");
                AddFieldAttributes(builder, 43);
                // The textarea gets its text as child content and has no change binder, so its
                // edits reach Valor and the cell only through oninput.
                builder.AddContent(70, Valor);
                builder.CloseElement();

                builder.CloseElement();
            }

            // For example, after typing 12 characters into a column with no usable maximum, the
            // label reads "12/3000" because OnInitialized applied the default.
            if (!ReadOnly)
            {
                builder.OpenElement(80, "label");
                builder.AddAttribute(81, "for", ControlId);
                builder.AddAttribute(82, "style", "font-size:xx-small");
                builder.AddContent(83, CharCount);
                builder.AddContent(84, "/");
                builder.AddContent(85, RowColumn!.MaxLength);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void AddFieldAttributes(RenderTreeBuilder builder, int sequence)
        {
            builder.AddAttribute(sequence, "id", ControlId);
            builder.AddAttribute(sequence + 1, "autocomplete", "on");
            builder.AddAttribute(sequence + 2, "type", "text");
            builder.AddAttribute(sequence + 3, "name", ControlId);
            builder.AddAttribute(sequence + 4, "role", "textbox");
            builder.AddAttribute(sequence + 5, "tabindex", "0");
            builder.AddAttribute(sequence + 6, "readonly", ReadOnly);
            builder.AddAttribute(sequence + 7, "aria-readonly", ReadOnly);
            builder.AddAttribute(sequence + 8, "aria-disabled", "false");
            builder.AddAttribute(sequence + 9, "maxlength", RowColumn!.MaxLength);
            builder.AddAttribute(sequence + 10, "class", Celda!.GetValidationStyle());
            builder.AddAttribute(sequence + 11, "oninput", new Action<ChangeEventArgs>(ChangingValue));
            builder.AddAttribute(sequence + 12, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
            builder.AddAttribute(sequence + 13, "style", "height:40px;");
        }

        #endregion

        #region methods

        protected override void OnInitialized()
        {
            Atributos = new Dictionary<string, object>();
            Atributos.Add("aria-labelledby", DescribedBy!);
            // MaxLength is a string. A null, zero or negative value is replaced with "3000", which
            // then appears in the counter and the maxlength attribute.
            if (RowColumn!.MaxLength != null && Convert.ToInt32(RowColumn.MaxLength) > 0)
                Atributos.Add("maxlength", RowColumn.MaxLength!);
            else
            {
                RowColumn.MaxLength = "3000";
                Atributos.Add("maxlength", RowColumn.MaxLength!);
            }

            // A recovered cell keeps its earlier edit and falls back to the original value if
            // there is none. Otherwise editing always starts from the original value.
            if(IsRecovered)
                Valor =Convert.ToString(Celda!.EditedValue ?? Celda.Value)!;
               else
                Valor =Convert.ToString(Celda!.Value)!;

           
            // Seeding EditedValue makes the edited and displayed text match before any keystroke.
            Celda.EditedValue = Valor;
            CharCounter(Valor!);

            if (GridValidator != null)
            {
                OnBlurValidation = GridValidator!.OnRowValidation;
            }

        }

        private void ChangedValue(ChangedEventArgs valor)
        {
            CharCount = valor.Value!.Length.ToString();

            Celda!.EditedValue = valor.Value;
            Valor = valor.Value;

            // Dirty is only ever set to true here, never reset, even if the text is typed back to
            // the original.
            if (Celda!.EditedValue != Celda!.Value)
            {
                Celda!.Dirty = true;
                OnBlurValidation.InvokeAsync(Celda);
            }

            if (RowColumn!.Required == true)
            {
                ValidaCelda();
            }
        }

        /// <summary>
        /// Runs on every keystroke through oninput. It updates the counter, Valor and the cell,
        /// then runs validation immediately only for required columns.
        /// </summary>
        private void ChangingValue(ChangeEventArgs e)
        {
            CharCounter(e.Value!.ToString()!);

            Celda!.EditedValue = e.Value.ToString();
            Valor = e.Value.ToString();
            if (Celda!.EditedValue != Celda!.Value)
            {
                Celda!.Dirty = true;
                OnBlurValidation.InvokeAsync(Celda);
            }

            if (RowColumn!.Required == true)
            {
                ValidaCelda();
            }
        }

        /// <summary>
        /// Kept as text because it is written straight into the counter label.
        /// </summary>
        private string CharCount = "0";
        private void CharCounter(string valor)
        {
            CharCount = valor.Length.ToString();
        }


        /// <summary>
        /// Blur validates every column, not just required ones, so length rules are enforced at the
        /// latest when focus leaves.
        /// </summary>
        private void OnBlur()
        {
            ValidaCelda();
        }
        private void ValidaCelda()
        {
            // A null edited value counts as empty, and the text is trimmed. This means all-space
            // input fails a required check, and lengths are measured after trimming: "  ab "
            // against MinValue "3" has length 2 and is invalid.
            string _valor = Celda!.EditedValue != null ? Celda!.EditedValue!.ToString()!.Trim() : "";

            if (_valor == "" && RowColumn!.Required == true)
            {
                Celda.Valid = false;
                Celda.ValidationMessage = $"{Localizer["Required Field"]}";
            }
            else
                Celda.Valid = true;


            // Checks run in order and each failure overwrites the message. An empty required cell
            // with MinValue "1" therefore ends with the minimum-length message.
            if (!string.IsNullOrEmpty(RowColumn!.MaxLength))
            {
                int maxLength;
                if (int.TryParse(RowColumn.MaxLength, out maxLength))
                {
                    if (_valor.Length > maxLength)
                    {
                        Celda.Valid = false;
                        Celda.ValidationMessage = $"{Localizer[$"This field cannot be longer than {maxLength} characters."]}";
                    }
                }
            }
            // MinValue is read here as a minimum character count, and a value that does not parse
            // as an integer is ignored.
            if (!string.IsNullOrEmpty((RowColumn!.MinValue)))
            {
                int minLength;
                if (int.TryParse(RowColumn!.MinValue, out minLength))
                {
                    if (_valor.Length < minLength)
                    {
                        Celda.Valid = false;
                        Celda.ValidationMessage = $"{Localizer[$"This field must be contain at least {minLength} characters."]}";
                    }
                }
            }


            // A valid cell has its message cleared. The row callback then fires whatever the
            // outcome, and StateHasChanged re-renders so the spans pick up the cell's new
            // validation style.
            if (Celda.Valid == false)
            {
                csValidation = "e-error";
            }
            else
            {
                csValidation = "";
                Celda.ValidationMessage = null!;
            }
            OnBlurValidation.InvokeAsync(Celda);
            StateHasChanged();
        }
        #endregion
    }
}
