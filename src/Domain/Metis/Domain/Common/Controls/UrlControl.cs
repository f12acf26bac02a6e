/*
 * Model for type "Url" in the converter; nothing beyond InputControlBase.
 */
namespace Metis.Domain.Common.Controls;

public class UrlControl : InputControlBase
{
}
