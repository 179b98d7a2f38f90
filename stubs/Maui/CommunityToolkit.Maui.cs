// Stand-in for CommunityToolkit.Maui, which is not available here: a toast prints its text.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder untouched, unlike the toolkit's version, which registers its
        /// handlers and services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast
    {
        private string text = string.Empty;

        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
            new() { text = message };

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"Toast: {text}");
            return Task.CompletedTask;
        }
    }
}
