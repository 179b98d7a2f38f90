/*
 * Sends an SMS through the Android SmsManager and tells the user the outcome with a short toast.
 * SendCommand does the platform work and turns every failure into false. SendSmsDirectlyAsync
 * calls it and then shows a Persian success or error toast through ShowToastAsync.
 */
using Android.Telephony;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace EKey_1.Models
{
    public static class SmsService
    {
        public static bool SendCommand(string phoneNumber, string message)
        {
            try
            {
                // A blank number or text returns false before any platform service is touched.
                if (string.IsNullOrWhiteSpace(phoneNumber) || string.IsNullOrWhiteSpace(message))
                    return false;

                SmsManager? smsManager;

                // روش جدید برای اندروید بالای 31 (که هشدار CS0618 را حل می‌کند)
                if (OperatingSystem.IsAndroidVersionAtLeast(31))
                {
                    // On API 31 and later the manager comes from the application context's system
                    // service; if the cast with "as" yields null, the method reaches the final
                    // return false.
                    smsManager = Android.App.Application.Context.GetSystemService(Java.Lang.Class.FromType(typeof(SmsManager))) as SmsManager;
                }
                else
                {
                    // روش پشتیبان برای اندروید زیر 31
                    #pragma warning disable CA1422 // Suppress warning for compatibility
                    smsManager = SmsManager.Default;
                    #pragma warning restore CA1422
                }

                if (smsManager != null)
                {
                    // No sent or delivery intents are passed, so true means only that this call
                    // returned without throwing, not that the message reached the device.
                    smsManager.SendTextMessage(
                        destinationAddress: phoneNumber,
                        scAddress: null,
                        text: message,
                        sentIntent: null,
                        deliveryIntent: null
                    );

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                // Any exception from the lookup or the send becomes false, so callers never see
                // it.
                return false;
            }
        }
        public static async Task SendSmsDirectlyAsync(string phoneNumber, string message)
        {
            bool success = SendCommand(phoneNumber, message);
            
            // Toast errors are swallowed here, so a failed toast cannot turn a completed send into
            // a faulted task.
            try 
            {
                if (success) 
                {
                    await ShowToastAsync("پیام ارسال شد");
                }
                else 
                {
                    await ShowToastAsync("خطا در ارسال پیامک");
                }
            }
            catch(Exception) { /* Ignore Toast errors on background tasks */ }
        }

        private static async Task ShowToastAsync(string text)
        {
            // The arguments are the text, a short duration and a text size of 14.
            var toast = Toast.Make(text, ToastDuration.Short, 14);
            await toast.Show();
        }
    }
}
