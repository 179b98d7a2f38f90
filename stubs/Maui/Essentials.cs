// Stand-ins for the platform part of MAUI Essentials, whose net10.0 assembly only throws
// NotImplementedInReferenceAssemblyException. Compiled into the app, these win over it (CS0436).
using System.Globalization;
using System.Text.Json;

namespace Microsoft.Maui.Storage
{
    // Keeps the values in a JSON file beside the program, so they last across starts as on the phone.
    public static class Preferences
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "preferences.json");

        public static T Get<T>(string key, T defaultValue) =>
            Load().TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

        public static void Set<T>(string key, T value) => Change(values => values[key] = Convert.ToString(value, CultureInfo.InvariantCulture)!);

        public static void Remove(string key) => Change(values => values.Remove(key));

        private static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))! : [];

        private static void Change(Action<Dictionary<string, string>> change)
        {
            var values = Load();
            change(values);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    // A request prints what is asked and grants it, as a user tapping Allow.
    public static class Permissions
    {
        private static readonly HashSet<Type> granted = [];

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() =>
            Task.FromResult(granted.Contains(typeof(TPermission)) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public static Task<PermissionStatus> RequestAsync<TPermission>()
        {
            Console.WriteLine($"Permission asked: {typeof(TPermission).Name} (allowed)");
            granted.Add(typeof(TPermission));
            return Task.FromResult(PermissionStatus.Granted);
        }

        public class Sms { }

        public class PostNotifications { }
    }

    // Runs the action on the main thread, through the dispatcher that the host provides.
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Dispatching.Dispatcher.GetForCurrentThread()!.Dispatch(action);
    }
}
