namespace Metis.Domain.Common.Controls;

/// <summary>A field whose Type has no model class of its own.</summary>
public class PlainControl : BaseControl
{
}
