/*
 * Empty event data, raised once when idle time passes the warning limit.
 */
namespace Metis.WebUI.Shared.Workers;

public class NotifySessionEventArgs : EventArgs
{
}
