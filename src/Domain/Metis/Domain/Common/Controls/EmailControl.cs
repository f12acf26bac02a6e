/*
 * Model for type "Email" in the converter; nothing beyond InputControlBase.
 */
namespace Metis.Domain.Common.Controls;

public class EmailControl : InputControlBase
{
}
