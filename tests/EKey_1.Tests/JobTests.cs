using EKey_1.Models;
using Xunit;

namespace EKey_1.Tests;

// One test a job of the app, typed into the phone stand-in as a user would.
public class JobTests
{
    /// <summary>
    /// Each read builds a new model, so a test that needs a device's Id again keeps one instance in
    /// a local; Car has no password, which the door tests rely on.
    /// </summary>
    private static DeviceModel Gate => new() { Name = "Gate", PhoneNumber = "09123456789", Password = "5678", DeviceType = "Garage" };
    private static DeviceModel Car => new() { Name = "Pride", PhoneNumber = "09121111111", DeviceType = "Car" };

    [Fact]
    public void StartListsSavedDevicesAndAsksPermissionsOnce()
    {
        string output = Phone.Start("tap 1\ntap 7", Gate, Car);

        // Only the output before the first control page is checked, so both devices must show on
        // the main page itself.
        string main = output[..output.IndexOf("== کنترل دستگاه")];
        Assert.Contains("image smartgarage.png\nGate\n", main);
        Assert.Contains("image car_side.png\nPride\n", main);
        // Going home with tap 7 brings the main page back without a second request, since the
        // first one leaves both permissions granted.
        Assert.Equal(1, Phone.Count(output, "Permission asked: Sms"));
        Assert.Equal(1, Phone.Count(output, "Permission asked: PostNotifications"));
    }

    [Fact]
    public void AddSavesTwoDevicesAndListsThem()
    {
        // NameEntry, MobileEntry, PasswordEntry and TypePicker are the page's field names, while +
        // and the save button are tapped by their text.
        string output = Phone.Start("""
            tap +
            type NameEntry Gate
            type MobileEntry 09123456789
            type PasswordEntry 5678
            tap ذخیره
            tap +
            type NameEntry Pride
            type MobileEntry 09121111111
            pick TypePicker Car
            tap ذخیره
            """);

        string main = Phone.LastScreen(output);
        Assert.StartsWith("== صفحه اصلی", main);
        Assert.Contains("image smartgarage.png\nGate\n", main);
        Assert.Contains("image car_side.png\nPride\n", main);
        var saved = Phone.SavedDevices();
        Assert.Equal(["Gate", "Pride"], saved.Select(d => d.Name));
        Assert.Equal(("09123456789", "5678"), (saved[0].PhoneNumber, saved[0].Password));
        Assert.Equal("Car", saved[1].DeviceType);
    }

    [Fact]
    public void AddRefusesABlankNameOrNumber()
    {
        // The second round types an empty number after the name, so the check fails on the number
        // alone. The alert's own button closes each alert, and the add page stays open.
        string output = Phone.Start("""
            tap +
            type MobileEntry 09123456789
            tap ذخیره
            tap باشه
            type NameEntry Gate
            type MobileEntry
            tap ذخیره
            """);

        Assert.Equal(2, Phone.Count(output, "<< خطا: نام و شماره دستگاه را وارد کنید. [باشه] >>"));
        Assert.StartsWith("== افزودن دستگاه", Phone.LastScreen(output));
        Assert.Null(Phone.Preference("SavedDevices"));
    }

    [Fact]
    public void EditReplacesTheDeviceUnderItsId()
    {
        var gate = Gate;
        // The edit page opens with Gate's values bound, and saving replaces Gate at its place in
        // the list under the same Id.
        string output = Phone.Start("tap 2\ntap ویرایش\ntype NameEntry Garage door\ntap ذخیره", gate, Car);

        Assert.Contains("[NameEntry] entry: Gate\n", output);
        Assert.Contains("\nGarage door\n", Phone.LastScreen(output));
        var saved = Phone.SavedDevices();
        Assert.Equal(["Garage door", "Pride"], saved.Select(d => d.Name));
        Assert.Equal(gate.Id, saved[0].Id);
    }

    [Fact]
    public void DeleteRemovesTheDeviceAfterConfirming()
    {
        // The delete goes through only once the confirm dialog is answered with its accept button,
        // which is listed first.
        string output = Phone.Start("tap 4\ntap حذف\ntap بله", Gate, Car);

        Assert.Contains("<< تایید حذف: آیا از حذف «Pride» اطمینان دارید؟ [بله] [خیر] >>", output);
        Assert.DoesNotContain("Pride", Phone.LastScreen(output));
        Assert.Equal(["Gate"], Phone.SavedDevices().Select(d => d.Name));
    }

    [Fact]
    public void TappingACardOpensItsControlPage()
    {
        // The title label takes the device name as its handle and carries a swipe. A second Start
        // checks that opening the other card overwrites SelectedDevicePhone.
        string output = Phone.Start("tap 3", Gate, Car);

        Assert.Contains("[Pride] swipe Pride\n[UpBorder]", Phone.LastScreen(output));
        Assert.Equal("09121111111", Phone.Preference("SelectedDevicePhone"));

        output = Phone.Start("tap 1", Gate, Car);
        Assert.Contains("[Gate] swipe Gate\n[UpBorder]", Phone.LastScreen(output));
        Assert.Equal("09123456789", Phone.Preference("SelectedDevicePhone"));
    }

    [Fact]
    public void DoorCommandSendsPasswordAndSuffixThenCoolsDownAcrossVisits()
    {
        // The second tap on UpBorder sends nothing. After going home and back, the tile is still
        // disabled, with a number printed under it.
        string output = Phone.Start("tap 1\ntap UpBorder\ntap UpBorder\ntap 7\ntap 1", Gate);

        Assert.Equal(1, Phone.Count(output, "SMS to 09123456789: 5678*11\nToast: پیام ارسال شد\n"));
        Assert.Equal(1, Phone.Count(output, "SMS to"));
        Assert.Matches(@"\[UpBorder\] \(disabled\)\n\d+\n\[UnlockBorder\]\n", Phone.LastScreen(output));
    }

    [Fact]
    public void DoorCommandCoolsDownPerDeviceFallsBackTo1234AndNeedsANumber()
    {
        // Locking Gate does not stop Car's lock right after, so the cooldown is kept per device.
        // Car, with no password, sends 1234 in its place. A device with no number gets an alert
        // and no SMS.
        string output = Phone.Start("tap 1\ntap LockBorder\ntap 7\ntap 3\ntap LockBorder", Gate, Car);

        Assert.Contains("SMS to 09123456789: 5678*44\n", output);
        Assert.Contains("SMS to 09121111111: 1234*44\n", output);

        output = Phone.Start("tap 1\ntap UpBorder", new DeviceModel { Name = "Gate" });
        Assert.Contains("<< خطا: دستگاه معتبری انتخاب نشده است. [باشه] >>", output);
        Assert.DoesNotContain("SMS to", output);
    }

    [Fact]
    public void SwipingTheTitleSendsTheSignalQueryOnceInTwentySeconds()
    {
        string output = Phone.Start("tap 1\nswipe Gate left\nswipe Gate left", Gate);

        Assert.Equal(1, Phone.Count(output, "SMS to 09123456789: 5678*66\n"));
        Assert.Equal(1, Phone.Count(output, "SMS to"));
    }

    [Fact]
    public void HomeTileGoesBackToMainPage()
    {
        string output = Phone.Start("tap 1\ntap 7", Gate);

        Assert.StartsWith("== صفحه اصلی", Phone.LastScreen(output));
    }

    [Fact]
    public void ReplyFromASavedDeviceIsToastedAndNotified()
    {
        // The first two come from Gate's number in +98 form. The known reply is replaced by the
        // app's own text and the unknown one is shown as it came, each as a toast and a
        // notification that opens MainActivity. The third number matches no saved device and gets
        // nothing.
        string output = Phone.Start("""
            sms +989123456789 Ok Door is lock
            sms +989123456789 Battery low
            sms +989350000000 Ok Door is lock
            """, Gate);

        Assert.Contains("Toast: Gate: درب قفل شد\nNotification [ekey_notifications] Gate: درب قفل شد (opens MainActivity)\n", output);
        Assert.Contains("Toast: Gate: Battery low\nNotification [ekey_notifications] Gate: Battery low (opens MainActivity)\n", output);
        Assert.Equal(2, Phone.Count(output, "Toast:"));
    }

    [Fact]
    public void ReplyMatchesTheSavedNumberInEachFormAndIgnoresCase()
    {
        var gate = Gate;
        gate.PhoneNumber = "+98 912 345 6789";
        // The saved number has +98 and spaces, while the replies come with a leading 0 or none and
        // in other letter case, yet both match.
        string output = Phone.Start("sms 09123456789 OK DOOR IS LOCK\nsms 9123456789 The Door is closed", gate);

        Assert.Contains("Toast: Gate: درب قفل شد\n", output);
        Assert.Contains("Toast: Gate: درب بسته شده است\n", output);
    }

    [Fact]
    public async Task SendCommandHandsTheSmsOverOnlyWithANumberAndText()
    {
        var printed = new StringWriter();
        Console.SetOut(printed);

        // A blank number or empty text makes SendCommand return false. SendSmsDirectlyAsync prints
        // the SMS and a toast for a good number, and for an empty number only a different toast,
        // all captured from Console.
        Assert.False(SmsService.SendCommand(" ", "5678*11"));
        Assert.False(SmsService.SendCommand("09123456789", ""));
        await SmsService.SendSmsDirectlyAsync("09123456789", "5678*11");
        await SmsService.SendSmsDirectlyAsync("", "5678*22");

        Assert.Equal("SMS to 09123456789: 5678*11\nToast: پیام ارسال شد\nToast: خطا در ارسال پیامک\n", printed.ToString());
    }
}
