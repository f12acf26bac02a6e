/*
 * Model for type "Select" in the converter; nothing beyond InputControlBase.
 */
namespace Metis.Domain.Common.Controls;

public class SelectControl : InputControlBase
{
}
