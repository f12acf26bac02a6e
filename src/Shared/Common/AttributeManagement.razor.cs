/*
 * Renders one labeled field in read-only form from one of three inputs: an AttributeDto, an
 * editable input control or a read-only control. OnParametersSet checks them in that order and
 * copies the name, value and identifiers from the first non-null one. It then looks up a view type
 * by reflection, built from the BrowseAttributes namespace, the title-cased data type and an
 * Attribute suffix. When that type exists it prepares an AttributeDto parameter and sets WasFound,
 * and BuildRenderTree hands the parameter to a DynamicComponent. Otherwise, or when the value is
 * empty, it shows the raw text or a placeholder.
 */
using Metis.Domain.Common.Controls;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SharedUI.Shared.Common;

public class AttributeManagement : ComponentBase
{
    [Parameter]
    public bool IsFromMethod { get; set; } = true;

    [Parameter]
    public bool ShowName { get; set; } = true;

    [Parameter]
    public AttributeDto Attribute { get; set; }

    [Parameter]
    public InputControlBase Control { get; set; }

    [Parameter]
    public ReadOnlyControl ReadOnlyControl { get; set; }

    /// <summary>
    /// Public, but overwritten on each parameter set, either from Oid or from the control's own
    /// ClientId; the content element's id is this value with a -readonly suffix.
    /// </summary>
    public string ClientId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The top and bottom margin classes are added only when IsFromMethod is true; otherwise
        // the class string ends with a trailing space.
        builder.AddAttribute(1, "class", "m-method-field-row " + (IsFromMethod ? "mt-4 mb-4" : ""));
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "m-method-field-value");
        if (ShowName)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "attribute-name");
            builder.AddContent(6, Name);
            builder.CloseElement();
        }
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "attribute-content");
        builder.AddAttribute(9, "id", ClientId + "-readonly");
        builder.AddAttribute(10, "name", Name);
        // The two-argument overload adds a bare style attribute with no value.
        builder.AddAttribute(11, "style");
        // A value whose data type has no view of its own (no Type to render) is shown as text.
        if ((Attribute == null && Control == null && ReadOnlyControl == null) || string.IsNullOrEmpty(Value) || (!WasFound && Control is not MultipleSelectControl))
        {
            if (string.IsNullOrEmpty(Value))
            {
                // A null or empty value renders as a fixed (---) marker rather than an empty span.
                builder.AddMarkupContent(12, "<span>(---)</span>");
            }
            else
            {
                builder.OpenElement(13, "span");
                builder.AddContent(14, Value);
                builder.CloseElement();
            }
        }
        else if (IsControl())
        {
            // Only selected options are listed, one li per item showing its Text. The for value
            // joins Prefix and item Value, so prefix A and value 3 give checkbox-option-A-3.
            if (Control is MultipleSelectControl multipleSelect)
            {
                builder.OpenElement(15, "ul");
                foreach (SelectListItem item in multipleSelect.Values)
                {
                    if (item.Selected)
                    {
                        builder.OpenElement(16, "li");
                        builder.AddAttribute(17, "class", "col-12");
                        builder.AddAttribute(18, "for", "checkbox-option-" + multipleSelect.Prefix + "-" + item.Value);
                        builder.AddContent(19, item.Text);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            else
            {
                // A lone non-multi-select control is drawn by the view type found in
                // OnParametersSet, with the prepared AttributeDto as its only parameter.
                builder.OpenComponent<DynamicComponent>(20);
                builder.AddAttribute(21, "Type", Type);
                builder.AddAttribute(22, "Parameters", Parameter);
                builder.CloseComponent();
            }
        }
        else
        {
            // Covers the remaining cases, chiefly an attribute or read-only source whose view type
            // was found, through the same DynamicComponent path.
            builder.OpenComponent<DynamicComponent>(23);
            builder.AddAttribute(24, "Type", Type);
            builder.AddAttribute(25, "Parameters", Parameter);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Returns the value unchanged unless the control is a MoneyControl, in which case
    /// MoneyToDecimal reparses it as a currency string.
    /// </summary>
    private string FormatValidValueControl()
    {
        string valor = Value;
        if (Control == null)
            return Value;
        if (Control is MoneyControl)
        {
            valor = MoneyToDecimal(Value);
        }

        return valor;
    }

    /// <summary>
    /// Each check is true only when exactly its own source is set and the other two are null; with
    /// two sources set, all three are false.
    /// </summary>
    private bool IsControl() => Control != null && ReadOnlyControl == null && Attribute == null;
    private bool IsReadOnlyControl() => Control == null && ReadOnlyControl != null && Attribute == null;
    private bool IsAttribute() => Control == null && ReadOnlyControl == null && Attribute != null;

    /// <summary>
    /// Normalizes only when the read-only control's data type is money, compared without regard to
    /// case by lowering it first.
    /// </summary>
    private string FormatValidValueReadOnly()
    {
        string valor = Value;

        if (ReadOnlyControl == null)
            return Value;
        string dataType = ReadOnlyControl.DataType.ToLower();
        if (dataType.Equals("money") )
        {
            valor = MoneyToDecimal(Value);
        }

        return valor;
    }
    /// <summary>
    /// Parses with the current culture's currency rules, so a symbol and group separators are
    /// accepted; under en-US, $1,234.50 becomes 1234.50. Text that fails to parse comes back as
    /// given.
    /// </summary>
    private string MoneyToDecimal(string moneyValue)
    {
        decimal result;
        if (decimal.TryParse(moneyValue, NumberStyles.Currency, CultureInfo.CurrentCulture.NumberFormat, out result))
        {
            return result.ToString();
        }
        return moneyValue;
    }
    /// <summary>
    /// Runs on every parameter update, so WasFound is cleared first and set again only when a view
    /// type is found. Value, Name and the other fields keep their previous contents when no source
    /// has a DataType.
    /// </summary>
    protected override void OnParametersSet()
    {
        WasFound = false;
        if (Attribute != null)
        {
            if (Attribute.DataType != null)
            {
                Value = Attribute.Value;
                Name = Attribute.Name;
                Oid = (int)Attribute?.Oid; 
                ClientId = Oid.ToString();
                // Lowering and then title-casing maps MONEY or money to Money, so the lookup
                // targets SharedUI.Shared.Common.BrowseAttributes.MoneyAttribute.
                var sType = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Attribute.DataType.ToLower()) ?? "";
                // A type name without an assembly is searched only in the calling assembly and the
                // core library, and GetType returns null when nothing matches.
                Type = System.Type.GetType(nameSpace + sType + "Attribute");
                if (Type != null)
                {
                    Parameter = new Dictionary<string, object>()
                    {
                       { "Attribute", Attribute }
                    };
                    WasFound = true;
                }
            }
        }
        else if (Control != null)
        {
            if (Control.DataType != null)
            {
                Value = Control.ValueString;
                Name = Control.DisplayName;
                Oid = Control.Oid;
                ClientId = Control.ClientId;
                var sType = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Control.DataType.ToLower()) ?? "";
                Type = System.Type.GetType(nameSpace + sType + "Attribute");
                if (Type != null)
                {
                    // The control's fields are copied into a new AttributeDto so every view
                    // receives the same parameter shape; NodeOid falls back to its default when
                    // there is no ControlValue or item.
                    var attribute = new AttributeDto()
                    {
                        Value = Control.ValueString,
                        DecimalDigits = Control.DecimalDigits,
                        NodeOid = Control.ControlValue != null && Control.ControlValue.item != null
                            ? Control.ControlValue.item.sourceNodeOid
                            : default,
                        Key = Control.AttributeKey
                    };
                    // Select controls pass ReadOnlyValue to the view, while Value, used for the
                    // empty check and the text fallback, stays ValueString.
                    if (Control.Type.Equals("Select"))
                    {
                        attribute.Value = Control.ReadOnlyValue;
                    }
                    Parameter = new Dictionary<string, object>()
                    {
                        { "Attribute", attribute }
                    };
                    WasFound = true;
                }
            }
        }
        else if (ReadOnlyControl != null)
        {
            if (ReadOnlyControl.DataType != null)
            {
                Value = ReadOnlyControl.ValueString;
                Name = ReadOnlyControl.DisplayName;
                Oid = ReadOnlyControl.Oid;
                ClientId = ReadOnlyControl.ClientId;
                var sType = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(ReadOnlyControl.DataType.ToLower()) ?? "";
                Type = System.Type.GetType(nameSpace + sType + "Attribute");
                if (Type != null)
                {
                    // Built like the control case, but without the Select substitution.
                    var attribute = new AttributeDto()
                    {
                        Value = ReadOnlyControl.ValueString,
                        DecimalDigits = ReadOnlyControl.DecimalDigits,
                        NodeOid = ReadOnlyControl.ControlValue != null && ReadOnlyControl.ControlValue.item != null
                            ? ReadOnlyControl.ControlValue.item.sourceNodeOid
                            : default,
                        Key = ReadOnlyControl.AttributeKey
                    };
                    Parameter = new Dictionary<string, object>()
                    {
                        { "Attribute", attribute }
                    };
                    WasFound = true;
                }
            }
        }

    }

    /// <summary>
    /// Prefix that, joined with the title-cased data type and the Attribute suffix, forms the full
    /// type name looked up in OnParametersSet.
    /// </summary>
    private string nameSpace = "SharedUI.Shared.Common.BrowseAttributes.";
    private string Value;
    private string Name;
    private int Oid;
    private Type Type;
    /// <summary>
    /// True only after the latest OnParametersSet found a view type; BuildRenderTree uses it to
    /// choose between text and the dynamic view.
    /// </summary>
    private bool WasFound = false;

    private IDictionary<string, object> Parameter;
}
