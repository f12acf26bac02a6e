namespace Metis.WebUI.Shared.Workers;

/// <summary>Watches the user's idle time: keeps the server session alive, warns before the session ends, ends it.</summary>
public interface ISessionWorker : IDisposable
{
    event EventHandler<RefreshEventArgs> OnRefreshSession;
    event EventHandler<NotifySessionEventArgs> OnNotifySessionEnding;
    event EventHandler<CloseNotifySessionEventArgs> OnCloseNotifySessionEnding;
    event EventHandler<EndSessionEventArgs> OnEndSession;

    /// <summary>The time until the session ends.</summary>
    TimeSpan TimeLeft { get; }

    /// <summary>Starts watching; later calls do nothing.</summary>
    void StartChecking();

    /// <summary>The user did something: the idle time starts again, and a showing warning closes.</summary>
    void ResetSessionChecker();
}
