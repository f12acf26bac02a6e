/*
 * Carries a changed control value and whether it came from recovery.
 */
namespace Metis.Domain.Common.Controls;

public class ControlValueEventArg : EventArgs
{
    public string Value { get; set; } = "";
    public bool IsRecovery { get; set; }
}
