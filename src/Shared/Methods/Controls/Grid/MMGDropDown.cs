/*
 * Edits one grid cell through a filterable Syncfusion drop-down list whose items come from the
 * Catalogo list of CatItem. OnInitialized converts the cell's value into one typed field chosen by
 * ContentType, and BuildRenderTree binds the list to that same field. A pick goes through the
 * list's ValueChange event into the string OnChange handler. That handler writes the item's Value
 * into Celda.EditedValue, flags the cell dirty, runs ValidaCelda for required columns and passes
 * the cell to the grid validator's OnRowValidation callback. The Atributos dictionary is shared
 * state: the list renders it as its HTML attributes, and SetTooltip rewrites its title entry.
 */
namespace SharedUI.Shared.Methods.Controls.Grid;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Syncfusion.Blazor.DropDowns;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Metis.Domain.Grid;
using Metis.Domain.Common.Definitions;
using SharedUI.Shared.Methods.Controls.Common;

public class MMGDropDown : ComponentBase
{
    /// <summary>
    /// HTML attributes handed to the drop-down. They are built once in OnInitialized, so a later
    /// change to DescribedBy is not picked up, and SetTooltip edits the title key in this same
    /// dictionary.
    /// </summary>
    private Dictionary<string, object> Atributos;

    [Parameter]
    public List<CatItem> Catalogo { get; set; }

    [Parameter]
    public DataType? ContentType { get; set; }

    [Parameter]
    public string PlaceHolder { get; set; }
    

    /// <summary>
    /// Only one of these holds the cell's value, picked by ContentType, and the list's two-way
    /// binding writes back into that same field.
    /// </summary>
    private string ValorS { get; set; }
    private int? ValorI { get; set; }
    private double? ValorD { get; set; }
    private bool? ValorB { get; set; }
    private DateTime? ValorDT { get; set; }

    [Parameter]
    public CeldValue Celda { get; set; }

    [Parameter]
    public string ControlId { get; set; }

    [Parameter]
    public string DescribedBy { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; } = false;

    [Parameter]
    public bool IsRecovered { get; set; }

    [Parameter]
    public MGridValidator GridValidator { get; set; }

    /// <summary>
    /// Stays a default EventCallback when no GridValidator is given, and InvokeAsync on it then
    /// completes without calling anything.
    /// </summary>
    private EventCallback<CeldValue> OnBlurValidation{ get; set; }
    [Parameter] public MetisColumn RowColumn { get; set; }
    /// <summary>
    /// Set to "e-error" when the last ValidaCelda run failed, otherwise empty.
    /// </summary>
    private string csValidation = "";

    [Inject] private IStringLocalizer<SharedUI.Localization.Resources> Localizer{ get; set; } = default;

    /// <summary>
    /// Runs once per component instance, so the typed value and the attributes reflect only the
    /// parameters of the first render.
    /// </summary>
    protected override void OnInitialized()
    {
        Atributos = new Dictionary<string, object>();
        Atributos.Add("aria-labelledby", DescribedBy);
        Atributos.Add("style", "height:40px;");
        if (GridValidator != null)
        {
            OnBlurValidation = GridValidator.OnRowValidation;
        }
        // A recovered cell resumes from its pending EditedValue instead of the original Value, or
        // from Value where the cell was never edited.
        // Each branch writes the converted value back to EditedValue, so later comparisons against
        // Value see the typed form.
        switch (ContentType)
        {
            case DataType.Number:
                if (IsRecovered == true)
                {
                    // Convert.ToInt32 turns null into 0, so a cell with neither value starts at 0;
                    // a string such as "12" becomes the int 12.
                    ValorI = Convert.ToInt32(Celda.EditedValue ?? Celda.Value);
                }
                else
                {
                    ValorI = Convert.ToInt32(Celda.Value);
                }
                Celda.EditedValue = ValorI;
                break;
            case DataType.Decimal:
            case DataType.Float:
            case DataType.Currency:
                if (IsRecovered == true)
                {
                    ValorD = Convert.ToDouble(Celda.EditedValue ?? Celda.Value);
                }
                else
                {
                    ValorD = Convert.ToDouble(Celda.Value);
                }
                Celda.EditedValue = ValorD;
                break;
            case DataType.Boolean:
                if (IsRecovered == true)
                {
                    // Convert.ToBoolean turns null into false.
                    ValorB = Convert.ToBoolean(Celda.EditedValue ?? Celda.Value);
                }
                else
                {
                    ValorB = Convert.ToBoolean(Celda.Value);
                }
                Celda.EditedValue = ValorB;
                break;
            case DataType.Date:
                if (IsRecovered == true)
                {
                    // Convert.ToDateTime turns null into DateTime.MinValue.
                    ValorDT = Convert.ToDateTime(Celda.EditedValue ?? Celda.Value);
                }
                else
                {
                    ValorDT = Convert.ToDateTime(Celda.Value);
                }
                // Unlike the other branches, which store the typed value, this one keeps the date
                // in EditedValue as a yyyy-MM-dd string.
                Celda.EditedValue = Convert.ToDateTime(ValorDT).ToString("yyyy-MM-dd");
                break;
            default:
                if (IsRecovered == true)
                {
                    // Convert.ToString turns null into an empty string.
                    ValorS = Convert.ToString(Celda.EditedValue ?? Celda.Value);
                }
                else
                {
                    ValorS = Convert.ToString(Celda.Value);
                }
                Celda.EditedValue = ValorS;
                break;
        }

        if (Catalogo != null)
        {
            // Matches CatItem.Key against ValorS, which only the default branch fills; the tooltip
            // then shows the matched item's Text.
            CatItem? currentItem = Catalogo.FirstOrDefault(ci=> ci.Key == ValorS);
            if (currentItem != null)
            {
                SetTooltip(currentItem.Text ?? string.Empty);
            }
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Nothing is rendered while ContentType is null.
        if (ContentType != null)
        {
            builder.OpenElement(0, "span");
            // The wrapping span and the list's CssClass both take the cell's validation style.
            builder.AddAttribute(1, "class", Celda?.GetValidationStyle());
            switch (ContentType)
            {
                case DataType.Number:
                    BuildDropDown<int?>(builder, ValorI, v => ValorI = v, () => ValorI, false);
                    break;
                case DataType.Decimal:
                case DataType.Float:
                    // Decimal, Float and Currency all bind the same double field.
                    BuildDropDown<double?>(builder, ValorD, v => ValorD = v, () => ValorD, false);
                    break;
                case DataType.Currency:
                    BuildDropDown<double?>(builder, ValorD, v => ValorD = v, () => ValorD, false);
                    break;
                case DataType.String:
                case DataType.Textarea:
                    // Only the default branch below asks for the item template; String and
                    // Textarea show the plain item text.
                    BuildDropDown<string>(builder, ValorS, v => ValorS = v, () => ValorS, false);
                    break;
                case DataType.Boolean:
                    BuildDropDown<bool?>(builder, ValorB, v => ValorB = v, () => ValorB, false);
                    break;
                case DataType.Date:
                    BuildDropDown<DateTime?>(builder, ValorDT, v => ValorDT = v, () => ValorDT, false);
                    break;
                default:
                    BuildDropDown<string>(builder, ValorS, v => ValorS = v, () => ValorS, true);
                    break;
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Value, setValue and valueExpression together form the Value, ValueChanged and
    /// ValueExpression binding that the list needs. The sequence numbers are constants, so Blazor's
    /// diff matches the same nodes on each render.
    /// </summary>
    private void BuildDropDown<TValue>(RenderTreeBuilder builder, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression, bool withItemTemplate)
    {
        builder.OpenComponent<SfDropDownList<TValue, CatItem>>(2);
        builder.AddAttribute(3, "AllowFiltering", true);
        builder.AddAttribute(4, "FilterType", FilterType.Contains);
        builder.AddAttribute(5, "HtmlAttributes", Atributos);
        builder.AddAttribute(6, "PopupHeight", "230px");
        builder.AddAttribute(7, "Placeholder", PlaceHolder);
        builder.AddAttribute(8, "DataSource", Catalogo);
        builder.AddAttribute(9, "Enabled", !this.ReadOnly);
        builder.AddAttribute(10, "CssClass", Celda?.GetValidationStyle());
        builder.AddAttribute(11, "Value", value);
        // Writes the pick into the typed field through setValue; the cell itself is updated
        // separately by the ValueChange event below.
        builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
        builder.AddAttribute(13, "ValueExpression", valueExpression);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<DropDownListEvents<TValue, CatItem>>(15);
            // The events bind to the list's own TValue (they attach only to a list of the same
            // types) and hand the pick on to the string handler; the empty entry stays null.
            content.AddAttribute(16, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<TValue, CatItem>>(this, e => OnChange(new ChangeEventArgs<string, CatItem> { Value = e.Value?.ToString(), ItemData = e.ItemData })));
            content.CloseComponent();
            content.OpenComponent<DropDownListFieldSettings>(17);
            // Shows CatItem.Text in the list and uses CatItem.Value as the bound value.
            content.AddAttribute(18, "Text", "Text");
            content.AddAttribute(19, "Value", "Value");
            content.CloseComponent();
            if (withItemTemplate)
            {
                content.OpenComponent<DropDownListTemplates<CatItem>>(20);
                // Each item is drawn as a div whose title repeats its Text, so long names can be
                // read on hover.
                content.AddAttribute(21, "ItemTemplate", (RenderFragment<CatItem>)(context => itemContent =>
                {
                    itemContent.OpenElement(22, "div");
                    itemContent.AddAttribute(23, "class", "name");
                    itemContent.AddAttribute(24, "title", context.Text);
                    itemContent.AddContent(25, context.Text);
                    itemContent.CloseElement();
                }));
                content.CloseComponent();
            }
            // Sets every input element's height to 40px, matching the height in Atributos. As
            // plain style markup it is not limited to this list.
            content.AddMarkupContent(26, "<style>\r\n                        input {\r\n                            height: 40px;\r\n                        }\r\n                    </style>");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// A null Value, as when the list is cleared, leaves EditedValue as it was, yet the dirty check
    /// below still runs.
    /// </summary>
    private void OnChange(ChangeEventArgs<string, CatItem> item)
    {
        if (item.Value != null)
        {
            Celda.EditedValue = item.ItemData.Value;
            if (RowColumn.Required)
            {
                ValidaCelda(item.ItemData.Value);
            }
        }
        // Only a difference from the original Value marks the cell dirty and notifies the grid
        // validator.
        if (Celda.EditedValue != Celda.Value)
        {
            Celda.Dirty = true;
            OnBlurValidation.InvokeAsync(Celda);
        }

        if (item != null)
        {
            // The tooltip follows the picked item's Text, and an empty Text keeps the previous
            // tooltip.
            if (item.ItemData != null && !string.IsNullOrEmpty(item.ItemData.Text))
            {
                if (!string.IsNullOrEmpty(item.ItemData.Text))
                {
                    SetTooltip(item.ItemData.Text);
                }
            }
        }
    }

    /// <summary>
    /// Empty or null input is ignored, so the title never becomes blank. An existing title is
    /// removed first because Dictionary.Add throws on a duplicate key.
    /// </summary>
    private void SetTooltip(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            if (Atributos != null)
            {
                if (Atributos.ContainsKey("title"))
                {
                    Atributos.Remove("title");
                }
                Atributos.Add("title", value ?? "");
            }
        }
    }

    /// <summary>
    /// These typed variants decide dirtiness with Celda.IsValueChanged&lt;T&gt; and run validation
    /// whenever the column is required.
    /// </summary>
    private void OnChange(ChangeEventArgs<int, CatItem> item)
    {
        if (item.ItemData != null)
        {
            Celda.EditedValue = item.ItemData.Value;
            if (Celda.IsValueChanged<int>())
            {
                Celda.Dirty = true;
                OnBlurValidation.InvokeAsync(Celda);    
            }
        }
        if (RowColumn.Required)
        {
            ValidaCelda(item.ItemData.Value);
        }
    }

    private void OnChange(ChangeEventArgs<double, CatItem> item)
    {
        if (item.ItemData != null)
        {
            Celda.EditedValue = item.ItemData.Value;
            if (Celda.IsValueChanged<double>())
            {
                Celda.Dirty = true;
                OnBlurValidation.InvokeAsync(Celda);
            }    
        }
        if (RowColumn.Required)
        {
            ValidaCelda(item.ItemData.Value);
        }
    }

    private void OnChange(ChangeEventArgs<bool, CatItem> item)
    {
        if (item.ItemData != null)
        {
            Celda.EditedValue = item.ItemData.Value;
            if (Celda.IsValueChanged<bool>())
            {
                Celda.Dirty = true;
                OnBlurValidation.InvokeAsync(Celda);
            }    
        }
        if (RowColumn.Required)
        {
            ValidaCelda(item.ItemData.Value);
        }
    }

    /// <summary>
    /// Required columns go through ValidaCelda, which notifies the grid validator itself at its
    /// end; other columns notify it directly.
    /// </summary>
    private void OnBlur()
    {
        if (RowColumn.Required)
        {
            ValidaCelda(Celda.EditedValue as string);
        }
        else
        {
            OnBlurValidation.InvokeAsync(Celda);
        }
    }

    /// <summary>
    /// Sets Celda.Valid and Celda.ValidationMessage from Celda.EditedValue according to
    /// ContentType. It then mirrors the result in csValidation, reports the cell and re-renders.
    /// </summary>
    private void ValidaCelda(string Valor)
    {
        switch(ContentType)
        {
            case DataType.Base64File:
            case DataType.DateTime:
            case DataType.FileURL:
            case DataType.Image:
            case DataType.Time:
            case DataType.Date:
            default:
                // Here a blank or "0" counts as missing, so a catalog entry whose Value is 0 fails
                // a required column. Date cells start this check holding a yyyy-MM-dd string.
                if (Celda.EditedValue.ToString().Trim() == "" || Celda.EditedValue.ToString().Trim() == "0")
                {
                    Celda.Valid = false;
                    Celda.ValidationMessage = $"{@Localizer["Required Field"]}";
                }
                else
                {
                    Celda.Valid = true;
                }
                break;
            case DataType.Number:
                // An empty value or limit is read as 0 (Convert throws on ""), which is why the
                // range checks below also test for null or "" before using the limits.
                int ValorIn = Convert.ToString(Celda.EditedValue).Trim() == "" ? 0 : Convert.ToInt32(Celda.EditedValue);
                int MinValueI = string.IsNullOrEmpty(RowColumn.MinValue) ? 0 : Convert.ToInt32(RowColumn.MinValue);
                int MaxValueI = string.IsNullOrEmpty(RowColumn.MaxValue) ? 0 : Convert.ToInt32(RowColumn.MaxValue);

                // An empty value fails without setting a message, so any earlier message stays.
                if (Celda.EditedValue.ToString().Trim() == "")
                {
                    Celda.Valid = false;
                }
                else
                {
                    Celda.Valid = true;
                    if (RowColumn.MinValue != null && RowColumn.MinValue != "")
                    {
                        // The message is written whether or not the check fails, and on success it
                        // is cleared at the end. Example: with Min "5" and Max "10", a value of 12
                        // passes Min, then fails Max with "Max Value is 10"; 7 passes both and
                        // ends with no message.
                        Celda.Valid = ValorIn < MinValueI ? false : true;
                        Celda.ValidationMessage = $"{@Localizer["Min Value is"]} {RowColumn.MinValue}";
                    }
                    // When no MinValue is set, the cell is still valid here, so Max is checked.
                    if (Celda.Valid)
                    {
                        if (RowColumn.MaxValue != null && RowColumn.MaxValue != "")
                        {
                            Celda.Valid = ValorIn > MaxValueI ? false : true;
                            Celda.ValidationMessage = $"{@Localizer["Max Value is"]} {RowColumn.MaxValue}";
                        }
                    }
                }
                break;
            case DataType.Decimal:
            case DataType.Float:
            case DataType.Currency:
                // Same flow as Number, but with double limits parsed with the current culture. For
                // example, Min "0.5" with a value of 0.25 fails with "Min Value is 0.5".
                double ValorDo = Convert.ToString(Celda.EditedValue).Trim() == "" ? 0 : Convert.ToDouble(Celda.EditedValue);
                double MinValueD = string.IsNullOrEmpty(RowColumn.MinValue) ? 0 : Convert.ToDouble(RowColumn.MinValue);
                double MaxValueD = string.IsNullOrEmpty(RowColumn.MaxValue) ? 0 : Convert.ToDouble(RowColumn.MaxValue);
                 if (Celda.EditedValue.ToString().Trim() == "")
                {
                    Celda.Valid = false;
                }
                else
                {
                    Celda.Valid = true;
                    if (RowColumn.MinValue != null && RowColumn.MinValue != "")
                    {
                        Celda.Valid = (ValorDo < MinValueD) ? false : true;
                        Celda.ValidationMessage = $"{@Localizer["Min Value is"]} {RowColumn.MinValue}";
                    }
                    if (Celda.Valid)
                    {
                        if (RowColumn.MaxValue != null && RowColumn.MaxValue != "")
                        {
                            Celda.Valid = ValorDo > MaxValueD ? false : true;
                            Celda.ValidationMessage = $"{@Localizer["Max Value is"]} {RowColumn.MaxValue}";
                        }
                    }
                }
                break;
            case DataType.Boolean:
                 if (Celda.EditedValue.ToString().Trim() == "")
                {
                    Celda.Valid = false;
                    Celda.ValidationMessage = $"{@Localizer["Required Field"]}";
                }
                else
                {
                    // The boolean itself is the verdict, so a required Boolean column passes only
                    // when true, and false gets no message of its own.
                    Celda.Valid = Convert.ToBoolean(Celda.EditedValue);
                }
                break;
            case DataType.String:
            case DataType.Textarea:
                if (Celda.EditedValue.ToString().Trim() == "")
                {
                    Celda.Valid = false;
                    Celda.ValidationMessage = $"{@Localizer["Required Field"]}";
                }
                else
                {
                    Celda.Valid = true;
                }
                break;   
        }

        if (!Celda.Valid)
        {
            csValidation = "";
            csValidation = "e-error";
        }
        else
        {
            csValidation = "";
            // A passing cell drops any Min or Max message left by the checks above.
            Celda.ValidationMessage = null;
        }

        // The grid validator is told about every result, pass or fail, before the component
        // re-renders with the new style.
        OnBlurValidation.InvokeAsync(Celda);
        StateHasChanged();
    }
}
