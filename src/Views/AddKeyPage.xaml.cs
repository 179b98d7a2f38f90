using System.Text.Json;
using EKey_1.Models;

namespace EKey_1.Views;

[QueryProperty(nameof(DeviceToEdit), "DeviceToEdit")]
public partial class AddKeyPage : ContentPage
{
    // The entries and the picker bind to this device: a new one, or the one MainPage hands over to edit.
    public DeviceModel DeviceToEdit
    {
        get => (DeviceModel)BindingContext;
        set => BindingContext = value;
    }

    public AddKeyPage()
    {
        InitializeComponent();
        BindingContext = new DeviceModel();
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        var device = DeviceToEdit;
        if (string.IsNullOrWhiteSpace(device.Name) || string.IsNullOrWhiteSpace(device.PhoneNumber))
        {
            await DisplayAlert("خطا", "نام و شماره دستگاه را وارد کنید.", "باشه");
            return;
        }

        // Same JSON list that MainPage.SaveDevices writes; an edited device keeps its Id and place.
        string savedDevicesJson = Preferences.Get("SavedDevices", string.Empty);
        var devices = string.IsNullOrEmpty(savedDevicesJson)
            ? new List<DeviceModel>()
            : JsonSerializer.Deserialize<List<DeviceModel>>(savedDevicesJson) ?? new List<DeviceModel>();

        int index = devices.FindIndex(d => d.Id == device.Id);
        if (index >= 0)
        {
            devices[index] = device;
        }
        else
        {
            devices.Add(device);
        }
        Preferences.Set("SavedDevices", JsonSerializer.Serialize(devices));

        await Shell.Current.GoToAsync("..");
    }
}
