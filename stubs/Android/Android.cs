// Stand-in for the Android SDK (Mono.Android), which is not available here: only the members that
// the app calls. Each does on this machine what the phone does: an SMS handed to SmsManager and a
// toast are printed; SMS_RECEIVED carries the messages the phone stand-in (stubs/Host) delivers.
using Android.Content;
using SmsMessage = Android.Telephony.SmsMessage;
using SmsManager = Android.Telephony.SmsManager;

namespace Java.Lang
{
    public class Class
    {
        public required Type Type { get; init; }
        public static Class FromType(Type type) => new() { Type = type };
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace Android.Content
{
    public class Context
    {
        /// <summary>
        /// Any class other than SmsManager gives null in this stub, unlike Android, which returns
        /// the system service registered for that class.
        /// </summary>
        public object? GetSystemService(Java.Lang.Class serviceClass) =>
            serviceClass.Type == typeof(SmsManager) ? SmsManager.Default : null;
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000 }

    public class Intent
    {
        public Intent(string action) => Action = action;
        public Intent(Context context, Type type) => Component = type;

        public string? Action { get; }
        public Type? Component { get; }
        // What an SMS_RECEIVED broadcast carries (Android keeps them as PDUs in its extras).
        public SmsMessage[] Messages { get; init; } = [];

        public Intent AddFlags(ActivityFlags flags) => this;
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context? context, Intent? intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string? Permission { get; set; }
    }
}

namespace Android.App
{
    public class Application : Context
    {
        public Application() => Context = this;
        public static Context Context { get; private set; } = new();
        public virtual void OnCreate() { }
    }

    public class Activity : Context { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string? Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x04000000, UpdateCurrent = 0x08000000 }

    public class PendingIntent
    {
        public required Intent Intent { get; init; }

        /// <summary>
        /// Ignores the request code and flags and returns a new PendingIntent, unlike Android,
        /// where they decide whether an existing one is reused or updated.
        /// </summary>
        public static PendingIntent? GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new() { Intent = intent };
    }

    public enum NotificationPriority { High = 1 }

    public class Notification
    {
        public required string ChannelId { get; init; }
        public string? Title { get; set; }
        public string? Text { get; set; }
        public PendingIntent? ContentIntent { get; set; }
    }
}

namespace Android.Telephony
{
    public class SmsManager
    {
        public static SmsManager Default { get; } = new();

        /// <summary>
        /// Prints the message instead of sending it and never fires sentIntent or deliveryIntent,
        /// unlike Android, which fires them once the SMS is sent and delivered.
        /// </summary>
        public void SendTextMessage(string? destinationAddress, string? scAddress, string? text,
            Android.App.PendingIntent? sentIntent, Android.App.PendingIntent? deliveryIntent) =>
            Console.WriteLine($"SMS to {destinationAddress}: {text}");
    }

    public class SmsMessage(string originatingAddress, string messageBody)
    {
        public string? DisplayOriginatingAddress { get; } = originatingAddress;
        public string? DisplayMessageBody { get; } = messageBody;
    }
}

namespace Android.Provider
{
    public static class Telephony
    {
        public static class Sms
        {
            public static class Intents
            {
                public static SmsMessage[]? GetMessagesFromIntent(Intent? intent) => intent?.Messages;
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        private string? text;

        public static Toast? MakeText(Context? context, string? text, ToastLength duration) => new() { text = text };

        public void Show() => Console.WriteLine($"Toast: {text}");
    }
}

namespace EKey_1
{
    // Stand-in for the Resource class that the Android build generates from Resources/.
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ic_notify = 0x7f080000;
        }
    }
}
