namespace Metis.Domain.Common.Definitions;

/// <summary>The data type of a grid column.</summary>
public enum DataType
{
    String,
    Int,
    Long,
    Decimal,
    Double,
    Float,
    Number,
    Currency,
    Boolean,
    Date,
    percentage
}
