/*
 * Model for type "Xml" in the converter; nothing beyond InputControlBase.
 */
namespace Metis.Domain.Common.Controls;

public class XmlControl : InputControlBase
{
}
