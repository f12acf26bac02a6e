namespace Metis.Domain.Common.Language;

/// <summary>The values kept for a wizard or a step.</summary>
public class Metadata
{
    public List<Parameter> Controls { get; set; } = new();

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
