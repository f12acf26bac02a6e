/*
 * Model for type "Html" in the converter; nothing beyond InputControlBase.
 */
namespace Metis.Domain.Common.Controls;

public class HtmlControl : InputControlBase
{
}
