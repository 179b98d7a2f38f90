/*
 * Shows the devices stored as a JSON array under the "SavedDevices" preference, reloading them
 * each time the page appears and then asking for SMS and notification permissions. Tapping a card
 * saves that device's trimmed phone number as the selected one, plays a short press animation and
 * opens a car or general control page, passing the device along. The options menu either opens the
 * add page in edit mode or, after confirmation, removes the device and rewrites the whole stored
 * list.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using EKey_1.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Storage;

namespace EKey_1.Views;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Set as the collection view's source in the constructor, so changes here show in the UI
    /// directly; SaveDevices writes its current contents back to preferences.
    /// </summary>
    public ObservableCollection<DeviceModel> Devices { get; set; } = new ObservableCollection<DeviceModel>();

    public MainPage()
    {
        InitializeComponent();
        // اتصال لیست محصولات به UI
        DevicesCollectionView.ItemsSource = Devices;
    }

    /// <summary>
    /// The device list is loaded before the permission prompts, so it is filled even while a dialog
    /// is open.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // با هر بار بازگشت به صفحه، لیست محصولات خوانده می‌شود
        LoadDevices();

        // چک کردن و گرفتن دسترسی‌های مورد نیاز
        await RequestRequiredPermissionsAsync();
    }

    /// <summary>
    /// Each permission is requested only when it is not already granted. The request's result is
    /// not checked, so a denial does not stop the page.
    /// </summary>
    private static async Task RequestRequiredPermissionsAsync()
    {
        var smsStatus = await Permissions.CheckStatusAsync<Permissions.Sms>();
        if (smsStatus != PermissionStatus.Granted)
        {
            await Permissions.RequestAsync<Permissions.Sms>();
        }

        var notifStatus = await Permissions.CheckStatusAsync<Permissions.PostNotifications>();
        if (notifStatus != PermissionStatus.Granted)
        {
            await Permissions.RequestAsync<Permissions.PostNotifications>();
        }
    }

    private void LoadDevices()
    {
        // Clearing first keeps each return to the page from adding the same devices again.
        Devices.Clear();
        string savedDevicesJson = Preferences.Get("SavedDevices", string.Empty);
        
        // A missing or empty preference leaves the list empty; JSON that reads as null is caught
        // by the check below.
        if (!string.IsNullOrEmpty(savedDevicesJson))
        {
            var deviceList = JsonSerializer.Deserialize<List<DeviceModel>>(savedDevicesJson);
            if (deviceList != null)
            {
                foreach (var device in deviceList)
                {
                    Devices.Add(device);
                }
            }
        }
    }

        // رویداد کلیک روی کارت دستگاه
        private async void OnDeviceCardTapped(object sender, TappedEventArgs e)
    {
        // Taps whose parameter is not a DeviceModel are ignored.
        if (e.Parameter is not DeviceModel device) return;

        
            // ذخیره شماره تلفن دستگاه انتخاب‌شده در تنظیمات

            if (!string.IsNullOrWhiteSpace(device.PhoneNumber))
            {
                // A blank number leaves the previously selected phone unchanged.
                Preferences.Set("SelectedDevicePhone", device.PhoneNumber.Trim());
            }
            // انیمیشن کلیک
            if (sender is VisualElement element)
            {
                // Shrinks to 96% in 50 ms, then grows back in 50 ms, about 100 ms in total before
                // navigating.
                await element.ScaleTo(0.96, 50);
                await element.ScaleTo(1.0, 50);
            }

            // ارسال مدل محصول به صفحه کنترل
            var parameters = new Dictionary<string, object>
            {
                { "CurrentDevice", device }
            };

        // Only an exact, case-sensitive "Car" opens the car page; any other type, including null,
        // goes to ControlPage.
        if (device.DeviceType == "Car")
        {
            await Shell.Current.GoToAsync("CarControlPage", parameters);
        }
        else
        {
            await Shell.Current.GoToAsync("ControlPage", parameters);
        }
    }


    // رویداد باز کردن منوی ویرایش و حذف
    private async void OnMoreOptionsTapped(object sender, TappedEventArgs e)
    {
        if (e.Parameter is not DeviceModel device) return;

        // Cancelling or dismissing the sheet matches neither branch below, so nothing happens.
        string result = await this.DisplayActionSheet($"مدیریت {device.Name}", "انصراف", null, "ویرایش", "حذف");

        if (result == "ویرایش")
        {
            var navigationParameter = new Dictionary<string, object>
            {
                { "DeviceToEdit", device }
            };
            await Shell.Current.GoToAsync("AddKeyPage", navigationParameter);
        }
        else if (result == "حذف")
        {
            bool confirm = await DisplayAlert("تایید حذف", $"آیا از حذف «{device.Name}» اطمینان دارید؟", "بله", "خیر");
            if (confirm)
            {
                // Saving right after removal keeps the stored list the same as what is shown.
                Devices.Remove(device);
                SaveDevices();
            }
        }
    }

    private void SaveDevices()
    {
        string json = JsonSerializer.Serialize(Devices);
        Preferences.Set("SavedDevices", json);
    }

    private async void OnAddKeyClicked(object sender, TappedEventArgs e)
    {
        // No DeviceToEdit is passed here, unlike the edit path.
        await Shell.Current.GoToAsync("AddKeyPage");
    }
}
