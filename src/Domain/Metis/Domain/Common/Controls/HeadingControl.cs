namespace Metis.Domain.Common.Controls;

/// <summary>A section heading; the fields after it, up to the next heading, belong to it.</summary>
public class HeadingControl : BaseControl
{
    public override bool IsHeader() => true;
}
