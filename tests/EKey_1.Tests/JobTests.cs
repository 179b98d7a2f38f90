using EKey_1.Models;
using Xunit;

namespace EKey_1.Tests;

// One test a job of the app, typed into the phone stand-in as a user would.
public class JobTests
{
    private static DeviceModel Gate => new() { Name = "Gate", PhoneNumber = "09123456789", Password = "5678", DeviceType = "Garage" };
    private static DeviceModel Car => new() { Name = "Pride", PhoneNumber = "09121111111", DeviceType = "Car" };

    [Fact]
    public void StartListsSavedDevicesAndAsksPermissionsOnce()
    {
        string output = Phone.Start("tap 1\ntap 7", Gate, Car);

        string main = output[..output.IndexOf("== کنترل دستگاه")];
        Assert.Contains("image smartgarage.png\nGate\n", main);
        Assert.Contains("image car_side.png\nPride\n", main);
        Assert.Equal(1, Phone.Count(output, "Permission asked: Sms"));
        Assert.Equal(1, Phone.Count(output, "Permission asked: PostNotifications"));
    }

    [Fact]
    public async Task SendCommandHandsTheSmsOverOnlyWithANumberAndText()
    {
        var printed = new StringWriter();
        Console.SetOut(printed);

        Assert.True(SmsService.SendCommand("09123456789", "5678*11"));
        Assert.False(SmsService.SendCommand(" ", "5678*11"));
        Assert.False(SmsService.SendCommand("09123456789", ""));
        await SmsService.SendSmsDirectlyAsync("", "5678*22");

        Assert.Equal("SMS to 09123456789: 5678*11\nToast: خطا در ارسال پیامک\n", printed.ToString());
    }
}
