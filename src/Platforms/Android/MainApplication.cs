/*
 * Android's application object. MAUI asks it for the app, which MauiProgram builds. At creation it
 * registers the high-importance channel that device replies are posted to, once the base start-up
 * has run.
 */
using Android.App;
using Android.Runtime;
using AndroidX.Core.App;

namespace EKey_1;

[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    public override void OnCreate()
    {
        base.OnCreate();
        // SmsReceiver posts the device replies to this channel; Android 8+ drops them without it.
        var channel = new NotificationChannelCompat.Builder("ekey_notifications", NotificationManagerCompat.ImportanceHigh)
            .SetName("EKey")
            .Build();
        NotificationManagerCompat.From(this).CreateNotificationChannel(channel);
    }
}
