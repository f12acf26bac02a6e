// Stand-in for Syncfusion.Blazor.Inputs.ChangedEventArgs: the text of a changed input.
namespace Syncfusion.Blazor.Inputs;

public class ChangedEventArgs
{
    public string Value { get; set; }
}
