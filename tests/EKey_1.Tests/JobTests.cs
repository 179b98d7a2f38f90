using EKey_1.Models;
using Xunit;

namespace EKey_1.Tests;

public class JobTests
{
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
