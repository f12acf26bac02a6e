// Stand-in for Syncfusion.Blazor.DropDowns.FilterType.
namespace Syncfusion.Blazor.DropDowns;

public enum FilterType
{
    StartsWith,
    EndsWith,
    Contains
}
