/*
 * Measures the user's idle time on a one-second timer and raises events for session end, a single
 * warning, a keep-alive refresh after activity, and a warning close when activity follows that
 * warning. After construction, shared fields change only under the sync lock. Each tick picks at
 * most one event inside the lock and raises it after releasing the lock. StartChecking begins the
 * ticks, ResetSessionChecker records activity, and Dispose stops the ticks.
 */
using Microsoft.Extensions.Configuration;

namespace Metis.WebUI.Shared.Workers;

/// <summary>
/// The idle-session watchdog. Its times come from the settings section "Session" (IdleWarningSeconds,
/// IdleEndSeconds, KeepAliveSeconds). Events are raised on the synchronization context that started it
/// (the renderer's), so handlers may render.
/// </summary>
public class SessionWorker : ISessionWorker
{
    private readonly TimeSpan warning, end, keepAlive;
    private readonly object sync = new();
    private Timer? timer;
    private SynchronizationContext? context;
    private DateTime lastActivity = DateTime.UtcNow, lastRefresh = DateTime.UtcNow;
    private bool activeSinceRefresh, warned;

    public SessionWorker(IConfiguration? configuration = null)
    {
        var section = configuration?.GetSection("Session");
        // With no configuration or missing keys, the limits are 780 s to warn, 900 s to end and
        // 300 s between refreshes.
        warning = TimeSpan.FromSeconds(section?.GetValue<double?>("IdleWarningSeconds") ?? 780);
        end = TimeSpan.FromSeconds(section?.GetValue<double?>("IdleEndSeconds") ?? 900);
        keepAlive = TimeSpan.FromSeconds(section?.GetValue<double?>("KeepAliveSeconds") ?? 300);
    }

    public event EventHandler<RefreshEventArgs>? OnRefreshSession;
    public event EventHandler<NotifySessionEventArgs>? OnNotifySessionEnding;
    public event EventHandler<CloseNotifySessionEventArgs>? OnCloseNotifySessionEnding;
    public event EventHandler<EndSessionEventArgs>? OnEndSession;

    public TimeSpan TimeLeft
    {
        get
        {
            // Example: 1000 s idle against the 900 s default gives a negative span, which is
            // clamped to zero.
            var left = end - (DateTime.UtcNow - lastActivity);
            return left < TimeSpan.Zero ? TimeSpan.Zero : left;
        }
    }

    public void StartChecking()
    {
        lock (sync)
        {
            if (timer != null)
                return;
            // Read by Raise; when null, Raise invokes handlers directly on whichever thread calls
            // it.
            context = SynchronizationContext.Current;
            lastActivity = lastRefresh = DateTime.UtcNow;
            warned = false;
            timer = new Timer(_ => Check(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }
    }

    public void ResetSessionChecker()
    {
        bool close;
        lock (sync)
        {
            lastActivity = DateTime.UtcNow;
            activeSinceRefresh = true;
            // Reads and clears the warning flag in one locked step, so concurrent resets raise
            // only one close.
            close = warned;
            warned = false;
        }
        if (close)
            Raise(() => OnCloseNotifySessionEnding?.Invoke(this, new CloseNotifySessionEventArgs()));
    }

    private void Check()
    {
        Action? raise = null;
        lock (sync)
        {
            if (timer == null)
                return;
            var now = DateTime.UtcNow;
            var idle = now - lastActivity;
            // Tested first, so reaching the end limit raises the end even when no warning was
            // raised; a null timer makes later ticks return early.
            if (idle >= end)
            {
                timer.Dispose();
                timer = null;
                raise = () => OnEndSession?.Invoke(this, new EndSessionEventArgs());
            }
            else if (idle >= warning && !warned)
            {
                warned = true;
                raise = () => OnNotifySessionEnding?.Invoke(this, new NotifySessionEventArgs());
            }
            else if (activeSinceRefresh && now - lastRefresh >= keepAlive)
            {
                // A refresh needs activity since the last refresh and a full keep-alive interval.
                activeSinceRefresh = false;
                lastRefresh = now;
                raise = () => OnRefreshSession?.Invoke(this, new RefreshEventArgs());
            }
        }
        // Raised after the lock is released, never while holding it.
        if (raise != null)
            Raise(raise);
    }

    private void Raise(Action raise)
    {
        if (context == null || SynchronizationContext.Current == context)
            raise();
        else
            context.Post(_ => raise(), null);
    }

    /// <summary>Stops watching and drops the handlers; StartChecking starts again.</summary>
    public void Dispose()
    {
        lock (sync)
        {
            timer?.Dispose();
            timer = null;
            // After this, events reach only handlers that subscribe again.
            OnRefreshSession = null;
            OnNotifySessionEnding = null;
            OnCloseNotifySessionEnding = null;
            OnEndSession = null;
        }
    }
}
