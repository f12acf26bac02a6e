namespace Metis.Domain.Common.Language;

/// <summary>
/// One step of a wizard. Its Key is the display key of the method that forms the step; its
/// "Condition" attribute, an XPath expression over the wizard document, decides whether it shows.
/// </summary>
public class Step : Parameter
{
    public const string ConditionAttribute = "Condition";
}
