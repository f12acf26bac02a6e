/*
 * Empty event data, raised to ask for a keep-alive session refresh.
 */
namespace Metis.WebUI.Shared.Workers;

public class RefreshEventArgs : EventArgs
{
}
