using System;

namespace EKey_1.Models
{

    /// <summary>
    /// Instances are stored as a JSON list under SavedDevices, and SmsReceiver reads that list to
    /// match incoming senders.
    /// </summary>
    public class DeviceModel
    {
        // خواص اصلی
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = string.Empty;
        public string PhoneNumber { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string DeviceType { get; set; } = string.Empty; // برای ذخیره نوع دستگاه

        // ✅ این بخش مهم است: متدهای کمکی برای جلوگیری از خطای XAML
        
        public string Mobile 
        { 
            get => PhoneNumber; 
            set => PhoneNumber = value; 
        }

        public string Type 
        { 
            get => DeviceType; 
            set => DeviceType = value; 
        }

        // این خاصیت باعث می‌شود اگر بعداً عکس‌ها اسم‌شان عوض شد، فقط اینجا تغییر دهید
        public string IconSource => !string.IsNullOrEmpty(Type) && Type.Equals("Car", StringComparison.OrdinalIgnoreCase)
            ? "car_side.png"
            : "smartgarage.png";
    }
}
