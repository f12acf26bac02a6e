namespace Metis.Domain.Enums;

/// <summary>How a method form shows its fields. Read-only has three spellings in the code: one value.</summary>
public enum MethodViewMode
{
    Editable = 0,
    Readonly = 1,
    ReadOnly = Readonly,
    READ_ONLY = Readonly
}
