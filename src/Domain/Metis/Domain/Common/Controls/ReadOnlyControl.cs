namespace Metis.Domain.Common.Controls;

/// <summary>A value shown and sent back as it is; the user does not edit it.</summary>
public class ReadOnlyControl : BaseControl
{
}
