/*
 * Keeps a newest-first observable list of notifications capped at a maximum count, where each
 * notification removes itself after a lifetime. The synchronization context captured at
 * construction is used to post that timed removal, so the collection is changed on the context
 * that created the service. Messages that are blank or only whitespace are dropped.
 */
using System.Collections.ObjectModel;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultClientNotificationService : IClientNotificationService
{
    public const int DefaultMaximumNotifications = 5;
    public static readonly TimeSpan DefaultNotificationLifetime = TimeSpan.FromSeconds(5);

    private readonly int maximumNotifications;
    private readonly TimeSpan notificationLifetime;
    private readonly SynchronizationContext? notificationSynchronizationContext;

    public DefaultClientNotificationService(int maximumNotifications = DefaultMaximumNotifications)
        : this(maximumNotifications, DefaultNotificationLifetime)
    {
    }

    public DefaultClientNotificationService(int maximumNotifications, TimeSpan notificationLifetime)
    {
        // A maximum below one becomes one; a lifetime of zero or less falls back to five seconds.
        this.maximumNotifications = maximumNotifications < 1 ? 1 : maximumNotifications;
        this.notificationLifetime = notificationLifetime > TimeSpan.Zero
            ? notificationLifetime
            : DefaultNotificationLifetime;
        // Null when the service is built off a context-bearing thread; removals then run on
        // whatever thread the delay resumes on.
        this.notificationSynchronizationContext = SynchronizationContext.Current;
    }

    public ObservableCollection<ClientNotification> Notifications { get; } = new();

    public void ShowInformation(string message)
        => this.Add(new ClientNotification(ClientNotificationSeverity.Information, message));

    public void ShowError(string message)
        => this.Add(new ClientNotification(ClientNotificationSeverity.Error, message));

    public void Dismiss(ClientNotification notification)
    {
        if (notification != null)
            this.Notifications.Remove(notification);
    }

    public void Clear() => this.Notifications.Clear();

    private void Add(ClientNotification notification)
    {
        if (string.IsNullOrWhiteSpace(notification.Message))
            return;

        // Index 0 holds the newest notification, so the oldest is always last.
        this.Notifications.Insert(0, notification);
        // Not awaited, so Add returns at once; if this notification is trimmed earlier, the later
        // Remove finds nothing and has no effect.
        this.DismissAfterLifetimeAsync(notification);

        // Trims from the end. With a maximum of 5, a sixth notification goes in at index 0 and the
        // one pushed to index 5 is dismissed.
        while (this.Notifications.Count > this.maximumNotifications)
        {
            var notificationToDismiss = this.Notifications[this.Notifications.Count - 1];
            this.Dismiss(notificationToDismiss);
        }
    }

    private async Task DismissAfterLifetimeAsync(ClientNotification notification)
    {
        await Task.Delay(this.notificationLifetime);

        // Removes directly when there is no captured context or execution already resumed on it;
        // otherwise it posts the removal to the captured context.
        if (this.notificationSynchronizationContext == null
            || ReferenceEquals(SynchronizationContext.Current, this.notificationSynchronizationContext))
        {
            this.Dismiss(notification);
            return;
        }

        this.notificationSynchronizationContext.Post(_ => this.Dismiss(notification), null);
    }
}
