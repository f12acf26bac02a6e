namespace Metis.Domain.Common.Language;

/// <summary>The values a wizard or a step keeps between saves, one control per key.</summary>
/// <summary>The values kept for a wizard or a step.</summary>
public class Metadata
{
    public List<Parameter> Controls { get; set; } = new();

    /// <summary>The control with this key, created (with a null value) when it is missing.</summary>
    public Parameter GetOrAddControl(string key)
    {
        var control = Controls.Find(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));
    public Parameter GetOrAddControl(string key)
    {
        var control = Controls.FirstOrDefault(c => c.Key == key);
        if (control == null)
        {
            control = new Parameter { Key = key };
            Controls.Add(control);
        }
        return control;
    }
}
