/*
 * Listens for incoming SMS broadcasts and picks out those sent by devices saved in Preferences.
 * For each matching sender it shows a Persian version of the message as a toast and as a
 * status-bar notification. For each message, OnReceive calls TryMatchDevice, which reads the JSON
 * list of DeviceModel stored under "SavedDevices" and compares numbers through CleanNumber.
 * TranslateText then looks up the body, and the UI work runs on the main thread.
 */
using Android.App;
using Android.Content;
using Android.Provider;
using AndroidX.Core.App;
using EKey_1.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using System.Text.Json;
using Telephony = Android.Provider.Telephony;

namespace EKey_1.Platforms.Android
{
    /// <summary>
    /// Exported with the BROADCAST_SMS permission, so only a broadcaster that holds that permission
    /// can deliver to this receiver.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true, Permission = "android.permission.BROADCAST_SMS")]
    [IntentFilter(new[] { "android.provider.Telephony.SMS_RECEIVED" })]
    public class SmsReceiver : BroadcastReceiver
    {
        // Keys are matched as case-insensitive substrings of the message body. The value of the
        // first key found is used, so the overlapping keys "he Door is closing" and "The Door is
        // closing" give the same text.
        private static readonly Dictionary<string, string> SmsTranslations = new(StringComparer.OrdinalIgnoreCase) 
{ 
    // Door status messages
    { "Ok Door  opened", "درب باز شد" },
    { "The Door is opening", "درب در حال باز شدن است" },
    { "The Door has been opened", "درب باز شده است" },
    { "Ok Door closed", "درب بسته شد" },
    { "he Door is closing", "درب در حال بسته شدن است" },
    { "The Door is closing", "درب در حال بسته شدن است" },
    { "The Door is closed", "درب بسته شده است" },
    
    // Control messages
    { "Ok Door is stop", "توقف حرکت درب" },
    { "Ok Door is lock", "درب قفل شد" },
    { "Ok Door is Unlock", "قفل درب باز شد" },
    { "Ok The door is already locked", "درب از قبل قفل است" },
    { "obstacle,the door cannot be closed", "وجود مانع، درب بسته نمی‌شود" },
    
    // Signal status
    { "Signal strength is weak", "قدرت سیگنال: ضعیف" },
    { "Signal strength is moderate", "قدرت سیگنال: متوسط" },
    { "Signal strength is strong", "قدرت سیگنال: قوی" },
    
    // Error messages
    { "the password must be 4 digits", "رمز عبور باید ۴ رقم باشد" },
    { "Wrong number", "شماره اشتباه است" },
    { "The maximum time can be 2 digits", "حداکثر زمان باید ۲ رقم باشد" }
};


        public override void OnReceive(Context? context, Intent? intent)
        {
            if (intent?.Action != "android.provider.Telephony.SMS_RECEIVED") return;
            if (context == null) return;

            // One broadcast can carry several message parts, and each part is matched and shown on
            // its own.
            var smsMessages = Telephony.Sms.Intents.GetMessagesFromIntent(intent);
            if (smsMessages == null || smsMessages.Length == 0) return;

            foreach (var sms in smsMessages)
            {
                var incoming = sms.DisplayOriginatingAddress ?? string.Empty;
                var rawMessage = sms.DisplayMessageBody ?? string.Empty;

                if (TryMatchDevice(incoming, out string deviceName))
                {
                    var translatedText = TranslateText(rawMessage);

                    // The toast and the notification are both posted to the main thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        global::Android.Widget.Toast.MakeText(context, $"{deviceName}: {translatedText}", global::Android.Widget.ToastLength.Long)?.Show();
                        ShowStatusBarNotification(context, deviceName, translatedText);
                    });
                }
            }
        }


        private static void ShowStatusBarNotification(Context context, string title, string message)
{
    try
    {
        // ایجاد Intent برای باز کردن MainActivity
        var intent = new Intent(context, typeof(MainActivity));
        intent.AddFlags(ActivityFlags.ClearTop);
        
        // Request code 0 with UpdateCurrent makes every notification share one PendingIntent,
        // which is updated in place; Immutable is required on Android 12 and later.
        var pendingIntent = PendingIntent.GetActivity(context, 0, intent, 
            PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

        // On Android 8 and later the notification appears only if a channel with this id exists.
        var builder = new NotificationCompat.Builder(context, "ekey_notifications")
            .SetSmallIcon(Resource.Drawable.ic_notify) 
            .SetContentTitle(title)
            .SetContentText(message)
            .SetAutoCancel(true)
            .SetPriority((int)NotificationPriority.High) // اهمیت بالا
            .SetContentIntent(pendingIntent); // اتصال به اینتنت

        // A random id from 1000 to 99998 makes each message a separate notification instead of
        // replacing the previous one.
        var notificationManager = NotificationManagerCompat.From(context);
        // استفاده از ID تصادفی برای اینکه نوتیفیکیشن‌های قبلی تکراری نشوند
        int notificationId = Random.Shared.Next(1000, 99999);
        notificationManager.Notify(notificationId, builder.Build());
    }
    catch (Exception)
    {
    }
}

        private static bool TryMatchDevice(string incomingNumber, out string deviceName)
        {
            deviceName = string.Empty;
            if (string.IsNullOrWhiteSpace(incomingNumber)) return false;

            var cleanIncoming = CleanNumber(incomingNumber);
            
            // خواندن لیست دستگاه‌ها از حافظه
            string? devicesJson = Preferences.Get("SavedDevices", string.Empty);
            // With no saved devices, no sender can match.
            if (string.IsNullOrEmpty(devicesJson)) return false;

            try 
            {
                // Malformed JSON throws here; the empty catch below turns that into false.
                var devices = System.Text.Json.JsonSerializer.Deserialize<List<DeviceModel>>(devicesJson);
                if (devices == null) return false;

                foreach (var d in devices)
                {
                    if (string.IsNullOrWhiteSpace(d.PhoneNumber)) continue;
                    
                    // After cleaning, a match needs either number to end with the other. For
                    // example, "09123456789" and "+98 912 345 6789" both clean to "9123456789",
                    // and the first device that matches supplies the name.
                    var cleanSaved = CleanNumber(d.PhoneNumber);
                    
                    // مقایسه انعطاف‌پذیر (چون پیام‌ها معمولاً با 09 شروع میشن و ذخیره‌ها با +98)
                    if (cleanIncoming.EndsWith(cleanSaved) || cleanSaved.EndsWith(cleanIncoming))
                    {
                        deviceName = d.Name;
                        return true;
                    }
                }
            }
            catch {}
            
            return false;
        }

        // تابع حذف فرمت‌های کشوری برای مقایسه بهتر
        private static string CleanNumber(string number)
        {
            // For example, "+98 912-345-6789" becomes "989123456789", then "9123456789" once the
            // "98" prefix is removed.
            var res = number.Replace(" ", "").Replace("-", "").Replace("+", "");
            if (res.StartsWith("98")) res = res.Substring(2);
            if (res.StartsWith("0")) res = res.Substring(1);
            return res;
        }

        private static string TranslateText(string rawMessage)
        {
            // Trimming only affects matching: if no key is found, the untrimmed original text is
            // returned.
            var content = rawMessage.Trim();
            foreach (var kvp in SmsTranslations)
            {
                if (content.Contains(kvp.Key, StringComparison.OrdinalIgnoreCase))
                {
                    return kvp.Value;
                }
            }
            return rawMessage;
        }
    }
}
