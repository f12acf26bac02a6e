namespace Metis.Domain.Common.Controls;

/// <summary>An amount of money; sent like a number.</summary>
public class MoneyControl : InputControlBase
{
    public override object GetValueByType() => ParseDecimal(ValueDecimalStr, out var d) ? d : 0M;
}
