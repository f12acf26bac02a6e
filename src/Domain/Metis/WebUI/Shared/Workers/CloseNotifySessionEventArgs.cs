/*
 * Empty event data, raised when activity closes a shown idle warning.
 */
namespace Metis.WebUI.Shared.Workers;

public class CloseNotifySessionEventArgs : EventArgs
{
}
