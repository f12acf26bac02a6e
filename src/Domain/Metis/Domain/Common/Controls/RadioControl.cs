/*
 * Model for type "Radio" in the converter; nothing beyond InputControlBase.
 */
namespace Metis.Domain.Common.Controls;

public class RadioControl : InputControlBase
{
}
