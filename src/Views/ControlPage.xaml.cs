/*
 * Drives a remote device by text message: each of five buttons, and a left swipe on the header,
 * sends the device's password (or "1234" if it has none) followed by a fixed code to the device's
 * phone number. After each send, that control enters a 20-second cooldown. The cooldown's end time
 * is stored in Preferences under a key built from the device phone and the control name, so it
 * survives leaving the page or restarting the app. OnAppearing creates a fresh cancellation
 * source, resolves the device, and resumes any stored countdowns. OnDisappearing cancels the
 * running countdowns without clearing their stored end times.
 */
using EKey_1.Models;
using System.Text.Json;

namespace EKey_1.Views;

[QueryProperty(nameof(CurrentDevice), "CurrentDevice")]
public partial class ControlPage : ContentPage
{
    private DeviceModel? _currentDevice;
    private CancellationTokenSource? _cancellationTokenSource;

    // مدت زمان خاموشی یکسره دکمه‌ها (پس‌زمینه) به ثانیه
    private const int CooldownDurationSeconds = 20;

    /// <summary>
    /// Shell navigation sets this through the query property. The trimmed phone is saved so that
    /// LoadCurrentDevice can pick the same device later, when the page opens without a device being
    /// passed in.
    /// </summary>
    public DeviceModel? CurrentDevice
    {
        get => _currentDevice;
        set
        {
            _currentDevice = value;
            // ذخیره مطمئن شماره تلفن در حافظه (با حذف فاصله‌های خارج از متن)
            if (_currentDevice != null && !string.IsNullOrWhiteSpace(_currentDevice.PhoneNumber))
            {
                Preferences.Set("SelectedDevicePhone", _currentDevice.PhoneNumber.Trim());
            }
            UpdateUI();
        }
    }

    public ControlPage()
    {
        InitializeComponent();
    }

    public ControlPage(DeviceModel device) : this()
    {
        CurrentDevice = device;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _cancellationTokenSource = new CancellationTokenSource();
        LoadCurrentDevice();
        RestoreAllCooldowns();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _cancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// A device that was already set by navigation or the constructor wins. Otherwise the saved
    /// device list is read from JSON, and the entry whose trimmed phone matches the last selected
    /// phone is chosen, falling back to the first entry. If the JSON is malformed, no device is
    /// chosen.
    /// </summary>
    private void LoadCurrentDevice()
    {
        if (_currentDevice != null)
        {
            UpdateUI();
            return;
        }

        string selectedPhone = Preferences.Get("SelectedDevicePhone", string.Empty);
        string savedDevicesJson = Preferences.Get("SavedDevices", string.Empty);

        if (!string.IsNullOrEmpty(savedDevicesJson))
        {
            try
            {
                var savedDevices = JsonSerializer.Deserialize<List<DeviceModel>>(savedDevicesJson);
                if (savedDevices != null && savedDevices.Count > 0)
                {
                    _currentDevice = savedDevices.FirstOrDefault(d => d.PhoneNumber.Trim() == selectedPhone.Trim()) ?? savedDevices.FirstOrDefault();
                }
            }
            catch
            {
                _currentDevice = null;
            }
        }

        UpdateUI();
    }

    private void UpdateUI()
    {
        if (_currentDevice != null)
        {
            DeviceTitleLabel.Text = _currentDevice.Name;
        }
    }

    /// <summary>
    /// For a device with phone " 555 " and the key "Up", this gives "Cooldown_555_Up". Cooldowns
    /// are therefore kept separately for each device, and a page with no device shares the
    /// "Default" slot.
    /// </summary>
    private string GetDeviceCooldownKey(string buttonKey)
    {
        string phone = _currentDevice?.PhoneNumber?.Trim() ?? "Default";
        return $"Cooldown_{phone}_{buttonKey}";
    }

    /// <summary>
    /// This runs on every appearance, so buttons whose cooldown ended while the page was hidden are
    /// re-enabled. Buttons still cooling down get a new countdown that is tied to the fresh token.
    /// </summary>
    private void RestoreAllCooldowns()
    {
        CheckAndResumeCooldown("Up", UpBorder, UpIcon, UpTimerLabel);
        CheckAndResumeCooldown("Unlock", UnlockBorder, UnlockIcon, UnlockTimerLabel);
        CheckAndResumeCooldown("Stop", StopBorder, StopIcon, StopTimerLabel);
        CheckAndResumeCooldown("Lock", LockBorder, LockIcon, LockTimerLabel);
        CheckAndResumeCooldown("Down", DownBorder, DownIcon, DownTimerLabel);
    }

    /// <summary>
    /// This checks the stored end time without any UI. An end time that has passed is deleted here,
    /// so a stale entry does not linger.
    /// </summary>
    private bool IsCooldownActive(string buttonKey)
    {
        string storageKey = GetDeviceCooldownKey(buttonKey);
        long savedTicks = Preferences.Get(storageKey, 0L);

        if (savedTicks > 0)
        {
            var targetTime = new DateTime(savedTicks);
            if (DateTime.Now < targetTime)
            {
                return true; // در وضعیت خاموشی پس‌زمینه
            }
            Preferences.Remove(storageKey);
        }
        return false;
    }

    /// <summary>
    /// The end time is stored as local DateTime ticks. Readers compare it against DateTime.Now.
    /// </summary>
    private void TriggerBackgroundCooldown(string buttonKey)
    {
        string storageKey = GetDeviceCooldownKey(buttonKey);
        DateTime targetTime = DateTime.Now.AddSeconds(CooldownDurationSeconds);
        Preferences.Set(storageKey, targetTime.Ticks);
    }

    /// <summary>
    /// The header has no countdown display. While its cooldown is active, a swipe is ignored
    /// silently.
    /// </summary>
    private async void OnHeaderSwipedLeft(object sender, SwipedEventArgs e)
    {
        if (IsCooldownActive("HeaderSignal"))
            return; // صامت و بدون تغییر رنگ پنل بالا

        if (_currentDevice == null || string.IsNullOrWhiteSpace(_currentDevice.PhoneNumber))
        {
            await DisplayAlert("خطا", "دستگاهی انتخاب نشده یا شماره تماس آن نامعتبر است.", "باشه");
            return;
        }

        string fullCommand = (string.IsNullOrWhiteSpace(_currentDevice.Password) ? "1234" : _currentDevice.Password) + "*66";

        // لرزش نرم و استاندارد پاسخ لمسی
        try { Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(60)); } catch { }

        // ارسال مستقیم بدون AlertDialog مزاحم
        await SendSmsCommandAsync(fullCommand);
        // The cooldown starts only after the send call has completed.
        TriggerBackgroundCooldown("HeaderSignal");
    }


    private async void OnUpClicked(object sender, EventArgs e)
    {
        // 🔥 کنسل کردن عملیات اگر قفل بودیم
        if (!UpBorder.IsEnabled) return;

        await SendCommandWithPassword("*11");
        TriggerNewCooldown("Up", UpBorder, UpIcon, UpTimerLabel);
    }

    private async void OnUnlockClicked(object sender, EventArgs e)
    {
        if (!UnlockBorder.IsEnabled) return;

        await SendCommandWithPassword("*55");
        TriggerNewCooldown("Unlock", UnlockBorder, UnlockIcon, UnlockTimerLabel);
    }

    private async void OnStopClicked(object sender, EventArgs e)
    {
        if (!StopBorder.IsEnabled) return;

        await SendCommandWithPassword("*33");
        TriggerNewCooldown("Stop", StopBorder, StopIcon, StopTimerLabel);
    }

    private async void OnLockClicked(object sender, EventArgs e)
    {
        if (!LockBorder.IsEnabled) return;

        await SendCommandWithPassword("*44");
        TriggerNewCooldown("Lock", LockBorder, LockIcon, LockTimerLabel);
    }

    private async void OnDownClicked(object sender, EventArgs e)
    {
        if (!DownBorder.IsEnabled) return;

        await SendCommandWithPassword("*22");
        TriggerNewCooldown("Down", DownBorder, DownIcon, DownTimerLabel);
    }

    private async void OnHomeClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//MainPage");
    }

    private async Task SendCommandWithPassword(string commandSuffix)
    {
        if (_currentDevice == null || string.IsNullOrWhiteSpace(_currentDevice.PhoneNumber))
        {
            await DisplayAlert("خطا", "دستگاه معتبری انتخاب نشده است.", "باشه");
            return;
        }

        string fullCommand = (string.IsNullOrWhiteSpace(_currentDevice.Password) ? "1234" : _currentDevice.Password) + commandSuffix;
        await SendSmsCommandAsync(fullCommand);

        // بدون نمایش DisplayAlert قوز بالا قوز
    }

    private async Task SendSmsCommandAsync(string command)
    {
        if (_currentDevice == null || string.IsNullOrWhiteSpace(_currentDevice.PhoneNumber))
            return;

        await SmsService.SendSmsDirectlyAsync(_currentDevice.PhoneNumber, command);
        // سایلنت محض 🤫
    }

    /// <summary>
    /// The end time is persisted first, so a countdown that is cut short can be resumed later. The
    /// countdown task is started but not awaited.
    /// </summary>
    private void TriggerNewCooldown(string buttonKey, Border border, Microsoft.Maui.Controls.Shapes.Path icon, Label timerLabel)
    {
        TriggerBackgroundCooldown(buttonKey);
        StartCooldownAsync(buttonKey, border, icon, timerLabel, CooldownDurationSeconds);
    }

    private void CheckAndResumeCooldown(string buttonKey, Border border, Microsoft.Maui.Controls.Shapes.Path icon, Label timerLabel)
    {
        string storageKey = GetDeviceCooldownKey(buttonKey);
        long savedTicks = Preferences.Get(storageKey, 0L);

        if (savedTicks > 0)
        {
            var targetTime = new DateTime(savedTicks);
            // Partial seconds are rounded up. For example, 12.3 s left shows a 13-second
            // countdown, while 0.2 s past the end gives 0 and the entry is cleared.
            var remainingSeconds = (int)Math.Ceiling((targetTime - DateTime.Now).TotalSeconds);

            if (remainingSeconds > 0)
            {
                _ = StartCooldownAsync(buttonKey, border, icon, timerLabel, remainingSeconds);
                return;
            }
            else
            {
                Preferences.Remove(storageKey);
                ResetButtonUI(border, icon, timerLabel);
                return;
            }
        }
        ResetButtonUI(border, icon, timerLabel);
    }

    /// <summary>
    /// The countdown shows initialSeconds down to 1, one second each. For example, 20 shows the
    /// values 20 through 1 over about 20 seconds before the button returns to normal.
    /// </summary>
    private async Task StartCooldownAsync(string buttonKey, Border border, Microsoft.Maui.Controls.Shapes.Path icon, Label timerLabel, int initialSeconds)
    {
        border.IsEnabled = false;
        border.Opacity = 0.5;
        icon.IsVisible = false;
        timerLabel.IsVisible = true;

        // The token is captured once. A countdown started before OnDisappearing stays bound to the
        // cancelled source, even after OnAppearing replaces that source.
        var token = _cancellationTokenSource?.Token ?? CancellationToken.None;
        try
        {
            for (int seconds = initialSeconds; seconds > 0; seconds--)
            {
                if (token.IsCancellationRequested) return;
                timerLabel.Text = seconds.ToString();
                await Task.Delay(1000, token);
            }
        }
        catch (TaskCanceledException) { return; }

        // Clearing the key and restoring the button happen only after a full, uncancelled
        // countdown.
        if (!token.IsCancellationRequested)
        {
            string storageKey = GetDeviceCooldownKey(buttonKey);
            Preferences.Remove(storageKey);
            ResetButtonUI(border, icon, timerLabel);
        }
    }

    /// <summary>
    /// This is the exact inverse of the disabled state set at the start of StartCooldownAsync: the
    /// label is hidden, the icon is shown, and the button is returned to full opacity and enabled.
    /// </summary>
    private void ResetButtonUI(Border border, Microsoft.Maui.Controls.Shapes.Path icon, Label timerLabel)
    {
        timerLabel.IsVisible = false;
        icon.IsVisible = true;
        border.Opacity = 1.0;
        border.IsEnabled = true;
    }
}
