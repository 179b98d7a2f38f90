// Stand-in for AndroidX.Core (Xamarin.AndroidX.Core), which is not available here: notifications are
// printed, and one posted to a channel that was never created is dropped, as Android 8+ does.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification notification;

            public Builder(Context context, string channelId) => notification = new() { ChannelId = channelId };

            /// <summary>
            /// Icon, auto-cancel and priority are ignored in this stub, unlike AndroidX, which
            /// stores them on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetContentTitle(string? title) { notification.Title = title; return this; }
            public Builder SetContentText(string? text) { notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent? intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }

    public class NotificationChannelCompat
    {
        public required string Id { get; init; }

        public class Builder
        {
            private readonly string id;

            public Builder(string id, int importance) => this.id = id;
            public Builder SetName(string? name) => this;
            public NotificationChannelCompat Build() => new() { Id = id };
        }
    }

    public class NotificationManagerCompat
    {
        public const int ImportanceHigh = 4;
        private static readonly HashSet<string> channels = [];

        public static NotificationManagerCompat From(Context context) => new();

        public void CreateNotificationChannel(NotificationChannelCompat channel) => channels.Add(channel.Id);

        /// <summary>
        /// The id is ignored here, while Android replaces an earlier notification that has the same
        /// id.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            if (!channels.Contains(notification.ChannelId))
                return;
            Console.WriteLine($"Notification [{notification.ChannelId}] {notification.Title}: {notification.Text}" +
                $" (opens {notification.ContentIntent?.Intent.Component?.Name})");
        }
    }
}
