namespace Metis.Domain.Common.Definitions;

/// <summary>
/// The data type of a grid column (also reached as Brabenia.Domain.Common.Definitions.DataType).
/// Local storage tests for the lower-case <see cref="percentage"/>.
/// </summary>
public enum DataType
{
    String,
    Textarea,
    Number,
    Int,
    Long,
    Decimal,
    Double,
    Float,
    Currency,
    percentage,
    Boolean,
    Date,
    DateTime,
    Time,
    Base64File,
    FileURL,
    Image
}
