using System.Globalization;
using System.Text.Json.Serialization;
using Metis.Domain.Enums;

namespace Metis.Domain.Common.Controls;

/// <summary>
/// A field of a method form as the API sends it, with its value, its checks and the fields that
/// observe it. The concrete class is chosen from <see cref="Type"/> when the JSON is read.
/// </summary>
[JsonConverter(typeof(BaseControlConverter))]
public class BaseControl
{
    private readonly List<BaseControl> observers = new();

    public int Oid { get; set; }
    public int MethodOid { get; set; }
    public string Key { get; set; } = "";
    public string Type { get; set; } = "";
    public string DataType { get; set; } = "";
    public string ClientId { get; set; } = "";
    public string Prefix { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string Xpath { get; set; } = "";
    public string AttributeKey { get; set; } = "";
    public string ActionInfoKey { get; set; } = "";
    public string ValueString { get; set; }
    private string valueDecimalStr;
    /// <summary>The number as typed; follows ValueString until it is set.</summary>
    public string ValueDecimalStr { get => valueDecimalStr ?? ValueString; set => valueDecimalStr = value; }
    public int DecimalDigits { get; set; }
    public object DefaultValue { get; set; }
    public MControlValue ControlValue { get; set; }
    public MethodViewMode ViewMode { get; set; }
    public bool Required { get; set; }
    public bool IsValidControl { get; set; } = true;
    public string ValidationErrorMessage { get; set; } = "";
    public bool IsLoading { get; set; }
    public bool Loaded { get; set; }
    public bool IsRecoveringData { get; set; }
    public string RecoveredData { get; set; }
    public string CustomJSCode { get; set; } = "";
    public List<CascadeEvent> Triggers { get; set; } = new();
    public List<CascadeEvent> Listeners { get; set; } = new();

    public event EventHandler<ControlValueEventArg> ValueChanged;

    public string GetPrefix() => Prefix;

    public bool IsRequired() => Required;

    public virtual bool IsHeader() => false;

    /// <summary>Checks the value, sets IsValidControl and the message, and returns the result.</summary>
    public bool IsValid()
    {
        ValidationErrorMessage = Validate() ?? "";
        IsValidControl = ValidationErrorMessage == "";
        return IsValidControl;
    }

    /// <summary>The message for a value that breaks a rule, or null.</summary>
    protected virtual string Validate()
    {
        if (Required && string.IsNullOrWhiteSpace(ValueString))
            return "This field is required.";
        return null;
    }

    /// <summary>The observer is notified with this control's value whenever it changes.</summary>
    public void Subscribe(BaseControl observer)
    {
        if (observer != null && observer != this && !observers.Contains(observer))
            observers.Add(observer);
    }

    public void RaiseValueChanged(string value, bool isRecovery)
    {
        ValueChanged?.Invoke(this, new ControlValueEventArg { Value = value ?? "", IsRecovery = isRecovery });
    }

    /// <summary>Tells the observers (not this control) the current value.</summary>
    public Task NotifyValueChanged()
    {
        foreach (var observer in observers.ToList())
            observer.RaiseValueChanged(ValueString ?? "", false);
        return Task.CompletedTask;
    }

    /// <summary>The value typed by DataType: decimal for NUMERIC and MONEY, bool, date or text.</summary>
    public virtual object GetValueByType()
    {
        switch (DataType?.ToUpperInvariant())
        {
            case "NUMERIC":
            case "MONEY":
            case "DECIMAL":
                return ParseDecimal(ValueDecimalStr, out var d) ? d : 0M;
            case "BOOLEAN":
                return bool.TryParse(ValueString, out var b) && b;
            case "DATE":
                return DateOnly.TryParse(ValueString, CultureInfo.InvariantCulture, out var date) ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : ValueString;
            default:
                return ValueString;
        }
    }

    public T GetStrongValueByType<T>() => GetStrongValueByType(default(T));

    /// <summary>ValueString read as T, or the fallback when it does not convert.</summary>
    public T GetStrongValueByType<T>(T fallback)
    {
        try
        {
            var text = typeof(T) == typeof(decimal) ? ValueDecimalStr : ValueString;
            if (string.IsNullOrWhiteSpace(text))
                return fallback;
            if (typeof(T) == typeof(decimal) && ParseDecimal(text, out var d))
                return (T)(object)d;
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.CurrentCulture);
        }
        catch
        {
            return fallback;
        }
    }

    /// <summary>What the local draft keeps for this control.</summary>
    public virtual string GetStoreData() => ValueString;

    protected static bool ParseDecimal(string text, out decimal value) =>
        decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value)
        || decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
}
