/*
 * Model for type "TextArea" in the converter; nothing beyond InputControlBase.
 */
namespace Metis.Domain.Common.Controls;

public class TextAreaControl : InputControlBase
{
}
