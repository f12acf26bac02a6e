/*
 * Model for type "Text" in the converter; nothing beyond InputControlBase.
 */
namespace Metis.Domain.Common.Controls;

public class TextControl : InputControlBase
{
}
