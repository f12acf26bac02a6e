/*
 * Empty event data, raised once idle time reaches the end limit.
 */
namespace Metis.WebUI.Shared.Workers;

public class EndSessionEventArgs : EventArgs
{
}
