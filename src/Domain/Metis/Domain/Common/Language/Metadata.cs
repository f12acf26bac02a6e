namespace Metis.Domain.Common.Language;

/// <summary>The values a wizard or a step keeps between saves, one control per key.</summary>
public class Metadata
{
    public List<Parameter> Controls { get; set; } = new();

    /// <summary>The control with this key, created (with a null value) when it is missing.</summary>
    public Parameter GetOrAddControl(string key)
    {
        var control = Controls.Find(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));
        if (control == null)
        {
            control = new Parameter { Key = key };
            Controls.Add(control);
        }
        return control;
    }
}
