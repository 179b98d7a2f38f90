// Stand-in for the phone: Android starting the app and MAUI's renderer drawing it. `dotnet run` starts
// this Main. It launches MainApplication and MainActivity, shows the App's window, then reads one
// command a line from standard input (tap, type, pick, swipe, sms, quit) and prints the screen after
// each. Everything runs on one main thread, whose queue also runs what the app posts to it.
using System.Collections.Concurrent;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Runtime;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace EKey_1.Host;

public static class Phone
{
    private static readonly MainLoop loop = new();
    private static readonly Dictionary<string, Element> handles = [];
    private static (string Title, string? Message, string[] Buttons, Action<string> Answer)? dialog;
    private static IMauiContext context = null!;

    public static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        SynchronizationContext.SetSynchronizationContext(loop);
        DispatcherProvider.SetCurrent(loop);

        var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        application.OnCreate();
        _ = new MainActivity();
        context = new MauiContext(new Services(application.Services));
        var window = (Window)application.Services.GetRequiredService<IApplication>().CreateWindow(null);
        window.Handler = new BlankElement(context);
        var shell = (Shell)window.Page!;
        shell.Handler = new BlankView(context);
        ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();

        new Thread(() =>
        {
            while (true)
            {
                loop.LineWanted.Wait();
                loop.Queue.Add(Console.ReadLine() ?? "quit");
            }
        }) { IsBackground = true }.Start();

        while (true)
        {
            // Lets what the last command started settle, then shows the screen and waits for a line.
            while (loop.Queue.TryTake(out var work, 300))
                Run(work);
            Print(window);
            loop.LineWanted.Release();
            object next;
            while ((next = loop.Queue.Take()) is not string)
                Run(next);
            var words = ((string)next).Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words[0] == "quit")
                return;
            try
            {
                Command(words);
            }
            catch (Exception e) when (e is KeyNotFoundException or IndexOutOfRangeException or InvalidCastException or ArgumentException)
            {
                Console.WriteLine($"? {next}: no such command or handle on this screen");
            }
        }
    }

    private static void Run(object work) => ((Action)work)();

    private static void Command(string[] words)
    {
        switch (words[0])
        {
            case "tap" when dialog is { } open:
                if (!open.Buttons.Contains(words[1]))
                    throw new KeyNotFoundException();
                dialog = null;
                open.Answer(words[1]);
                break;
            case "tap" when handles[words[1]] is Button button:
                button.SendClicked();
                break;
            case "tap":
                var view = (View)handles[words[1]];
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!
                        .Invoke(tap, [view, null]);
                break;
            case "type":
                ((Entry)handles[words[1]]).Text = words.Length > 2 ? words[2] : string.Empty;
                break;
            case "pick":
                var picker = (Picker)handles[words[1]];
                picker.SelectedIndex = picker.ItemsSource.IndexOf(words[2]);
                break;
            case "swipe":
                var swiped = (View)handles[words[1]];
                foreach (var swipe in swiped.GestureRecognizers.OfType<SwipeGestureRecognizer>())
                    swipe.SendSwiped(swiped, Enum.Parse<SwipeDirection>(words[2], true));
                break;
            case "sms":
                // Android hands SMS_RECEIVED to each receiver whose filter names it.
                var intent = new Intent("android.provider.Telephony.SMS_RECEIVED")
                {
                    Messages = [new Android.Telephony.SmsMessage(words[1], words.Length > 2 ? words[2] : string.Empty)]
                };
                // Enabled, Exported and Permission on the receiver's attribute are not checked
                // here, unlike Android, which delivers nothing to a disabled receiver; each
                // delivery makes a new receiver, as Android does for one declared in its manifest.
                foreach (var type in typeof(Phone).Assembly.GetTypes().Where(t => t.GetCustomAttributes<IntentFilterAttribute>()
                    .Any(f => f.Actions.Contains(intent.Action)) && t.IsSubclassOf(typeof(BroadcastReceiver))))
                    ((BroadcastReceiver)Activator.CreateInstance(type)!).OnReceive(Android.App.Application.Context, intent);
                break;
            default:
                throw new KeyNotFoundException();
        }
    }

    private static void Print(Window window)
    {
        var page = ((Shell)window.Page!).CurrentPage;
        page.Handler ??= new BlankView(context);
        var names = page.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(f => typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) != null)
            .ToDictionary(f => (Element)f.GetValue(page)!, f => f.Name);
        var lines = new List<(string Text, Element? Element, string? Handle)>();
        Walk(page, names, lines);

        handles.Clear();
        Console.WriteLine($"== {page.Title} ==");
        int number = 0;
        foreach (var (text, element, handle) in lines)
        {
            if (element == null)
            {
                Console.WriteLine(text);
                continue;
            }
            // A handle that is missing, has a space or is shared on this screen becomes the element's number.
            number++;
            string key = handle == null || handle.Contains(' ') || lines.Count(l => l.Handle == handle) > 1 ? number.ToString() : handle;
            handles[key] = element;
            Console.WriteLine($"[{key}]{text}");
        }
        if (dialog is { } open)
            Console.WriteLine($"<< {open.Title}{(open.Message == null ? "" : $": {open.Message}")} {string.Join(" ", open.Buttons.Select(b => $"[{b}]"))} >>");
    }

    private static void Walk(Element element, Dictionary<Element, string> names, List<(string, Element?, string?)> lines)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        names.TryGetValue(element, out var name);
        var gestures = (element as View)?.GestureRecognizers ?? [];
        string disabled = element is VisualElement { IsEnabled: false } ? " (disabled)" : string.Empty;
        switch (element)
        {
            case Entry entry:
                lines.Add(($" entry: {(string.IsNullOrEmpty(entry.Text) ? $"({entry.Placeholder})" : entry.Text)}", entry, name ?? entry.Placeholder));
                return;
            case Picker picker:
                lines.Add(($" picker: {(picker.SelectedIndex < 0 ? $"({picker.Title})" : picker.SelectedItem)} of {string.Join(", ", picker.ItemsSource.Cast<object>())}", picker, name ?? picker.Title));
                return;
            case Button button:
                lines.Add((disabled, button, name ?? button.Text));
                return;
            case Image image:
                lines.Add(($"image {(image.Source as FileImageSource)?.File}", null, null));
                break;
            case Label label when !gestures.Any():
                lines.Add((label.Text ?? string.Empty, null, null));
                break;
        }
        if (gestures.OfType<TapGestureRecognizer>().Any() || gestures.OfType<SwipeGestureRecognizer>().Any())
        {
            var text = (element as Label)?.Text ?? ((element as Border)?.Content as Label)?.Text;
            string swipe = gestures.OfType<SwipeGestureRecognizer>().Any() ? " swipe" : string.Empty;
            lines.Add(($"{disabled}{swipe}{(text == null ? "" : $" {text}")}", element, name ?? text));
            if (element is Border { Content: Label })
                return;
        }
        if (element is ItemsView { ItemTemplate: { } template, ItemsSource: { } items })
        {
            // A CollectionView's item views are the platform's to make.
            foreach (var item in items)
            {
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                view.Parent = element;
                Walk(view, names, lines);
            }
            return;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            Walk(child, names, lines);
    }

    private static Task<bool> Alert(Page page, AlertArguments alert)
    {
        dialog = (alert.Title, alert.Message, new[] { alert.Accept, alert.Cancel }.OfType<string>().ToArray(),
            answer => alert.SetResult(answer == alert.Accept));
        return alert.Result.Task;
    }

    private static Task<string> ActionSheet(Page page, ActionSheetArguments sheet)
    {
        dialog = (sheet.Title, null, sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).OfType<string>().ToArray(),
            sheet.SetResult);
        return sheet.Result.Task;
    }

    // The app's services, plus the dialogs that the platform shows.
    private sealed class Services(IServiceProvider services) : IKeyedServiceProvider
    {
        public object? GetService(Type serviceType) => services.GetService(serviceType);

        /// <summary>
        /// The two keys give Alert and ActionSheet for the dialogs, so a dialog is printed after
        /// the screen instead of shown as a platform popup, and its task finishes only when a later
        /// tap names one of its buttons.
        /// </summary>
        public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)Alert,
            "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)ActionSheet,
            _ => (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
        };

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} {serviceKey}");
    }

    // A handler with no native view: enough for MAUI to treat the element as shown.
    private sealed class BlankElement : ElementHandler<IElement, object>
    {
        public BlankElement(IMauiContext context) : base(new PropertyMapper<IElement>()) => SetMauiContext(context);
        protected override object CreatePlatformElement() => new();
    }

    private sealed class BlankView : ViewHandler<IView, object>
    {
        public BlankView(IMauiContext context) : base(new PropertyMapper<IView>()) => SetMauiContext(context);
        protected override object CreatePlatformView() => new();
    }

    // The main thread's queue, as its synchronization context and as MAUI's dispatcher.
    private sealed class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        public readonly BlockingCollection<object> Queue = [];
        public readonly SemaphoreSlim LineWanted = new(0);

        /// <summary>
        /// Always false, on any thread, unlike MAUI's dispatcher, which says true on a thread other
        /// than its own.
        /// </summary>
        public bool IsDispatchRequired => false;
        public override void Post(SendOrPostCallback callback, object? state) => Queue.Add((Action)(() => callback(state)));
        public bool Dispatch(Action action) { Queue.Add(action); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Queue.Add(action));
            return true;
        }
        /// <summary>
        /// Timers are not supported here, unlike MAUI, whose dispatcher returns one, so creating a
        /// dispatcher timer throws.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
        /// <summary>
        /// Returns this loop on every thread, while MAUI gives null on a thread that has no
        /// dispatcher.
        /// </summary>
        public IDispatcher GetForCurrentThread() => this;
    }
}
