/*
 * Model for type "File" in the converter; nothing beyond InputControlBase.
 */
namespace Metis.Domain.Common.Controls;

public class FileControl : InputControlBase
{
}
