// Stand-in for the phone (a device, not rebuilt here): it starts MainActivity as Android does, runs
// the app's main thread, shows the page on top (and its open alerts) as numbered text lines and takes
// touches as typed commands: tap N, type N text, pick N i, swipe N, back, show, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.OS;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TeltaRen.Phone
{
    /// <summary>
    /// Every alert line answers false, the cancel result, even when the alert has an accept button.
    /// On a Xamarin.Forms Android device, DisplayAlert gives true when accept is pressed.
    /// </summary>
    public class Phone
    {
        readonly List<(string text, Action<string> touch)> lines = new List<(string, Action<string>)>();
        readonly ConditionalWeakTable<Element, object> renderers = new ConditionalWeakTable<Element, object>();
        readonly HashSet<Picker> hooked = new HashSet<Picker>();
        readonly List<Picker> openPickers = new List<Picker>();
        int linksShown, crashesShown;

        /// <summary>Points the app at the server, then starts it as Android starts MainActivity.</summary>
        public Phone(string server)
        {
            App.domain = server.TrimEnd('/');
            App.URL = App.domain + "/wp-admin/admin-ajax.php";
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents"));
            linksShown = Forms.OpenedUris.Count;
            crashesShown = Looper.Crashes.Count;
            var activity = new MainActivity();
            Looper.Post(() =>
            {
                activity.PerformCreate(null);
                // The main page is shown, so that its alerts open.
                if (activity.Application.MainPage != null) Prepare(activity.Application.MainPage);
                // A new main page replaces all that was shown, the modal pages too, as on Android.
                activity.Application.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName != nameof(Application.MainPage)) return;
                    while (activity.Application.MainPage.Navigation.ModalStack.Count > 0)
                        activity.Application.MainPage.Navigation.PopModalAsync(false);
                };
            });
            Looper.WaitIdle();
        }

        /// <summary>The page on top: the top modal, else the navigation's current page.</summary>
        public Page Top
        {
            get
            {
                Page main = Application.Current.MainPage;
                Page page = main.Navigation.ModalStack.LastOrDefault() ?? main;
                while (page is NavigationPage || page is CarouselPage)
                    page = page is NavigationPage n ? n.CurrentPage : ((CarouselPage)page).CurrentPage;
                return page;
            }
        }

        public IReadOnlyList<string> Lines => lines.Select(l => l.text).ToList();

        /// <summary>Carries out one typed command and returns the screen after it.</summary>
        public string Do(string command)
        {
            string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            Looper.Post(() => Touch(words));
            Looper.WaitIdle();
            return Show();
        }

        void Touch(string[] words)
        {
            switch (words.FirstOrDefault())
            {
                case "tap":
                case "type":
                case "pick":
                    lines[int.Parse(words[1]) - 1].touch?.Invoke(words.Length > 2 ? words[2] : null);
                    break;
                case "swipe":
                    var carousel = (CarouselPage)(Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? ((NavigationPage)Application.Current.MainPage).CurrentPage);
                    carousel.CurrentPage = carousel.Children[int.Parse(words[1]) - 1];
                    break;
                case "back":
                    var navigation = Application.Current.MainPage.Navigation;
                    // With no modal page and only the root page on the stack, back does nothing
                    // here. The Android back button on a Xamarin.Forms root page closes the
                    // activity instead.
                    if (navigation.ModalStack.Count > 0) navigation.PopModalAsync();
                    else if (navigation.NavigationStack.Count > 1) navigation.PopAsync();
                    break;
            }
        }

        /// <summary>Lays out the page on top at the screen size and lists what it shows.</summary>
        public string Show()
        {
            Page page = Top;
            Looper.Post(() =>
            {
                Prepare(page);
                page.Layout(new Rectangle(0, 0, App.ScreenSize.Width, App.ScreenSize.Height));
                page.ForceLayout();
            });
            Looper.WaitIdle();
            string shown = null;
            Looper.Post(() => shown = Print(page));
            Looper.WaitIdle();
            return shown;
        }

        string Print(Page page)
        {
            lines.Clear();
            foreach (var element in Children(page)) Print(element);
            foreach (var picker in openPickers.ToList())
                lines.Add(($"picker \"{picker.Title}\": " + string.Join(" | ", picker.Items.Select((item, i) => i + " " + item)), index =>
                {
                    picker.SelectedIndex = int.Parse(index);
                    openPickers.Remove(picker);
                }));
            foreach (var alert in Forms.OpenAlerts.ToList())
                lines.Add(($"alert \"{alert.Title}\": {alert.Message} [{alert.Cancel}]", _ =>
                {
                    Forms.OpenAlerts.Remove(alert);
                    // Any alert is answered with false here, while a real DisplayAlert with an
                    // accept button gives true when that button is pressed.
                    alert.SetResult(false);
                }));

            var screen = new List<string> { "== " + page.GetType().Name + Position(page) + " ==" };
            screen.AddRange(lines.Select((l, i) => $"{i + 1,3} {l.text}"));
            screen.AddRange(Forms.OpenedUris.Skip(linksShown).Select(uri => "opened link: " + uri));
            linksShown = Forms.OpenedUris.Count;
            screen.AddRange(Looper.Crashes.Skip(crashesShown).Select(e => "app stopped: " + e.Message));
            crashesShown = Looper.Crashes.Count;
            return string.Join("\n", screen);
        }

        static string Position(Page page) =>
            page.Parent is CarouselPage c ? $" (page {c.Children.IndexOf((ContentPage)page) + 1} of {c.Children.Count})" : "";

        static IEnumerable<Element> Children(Element element) => ((IElementController)element).LogicalChildren;

        /// <summary>Creates the renderers registered for the views, and opens pickers that ask for focus.</summary>
        void Prepare(Element element)
        {
            if (element is VisualElement visual) visual.IsPlatformEnabled = true;
            if (!renderers.TryGetValue(element, out _))
            {
                Type handler = Registrar.Registered.GetHandlerType(element.GetType());
                object renderer = handler == null ? element : Activator.CreateInstance(handler);
                renderers.Add(element, renderer);
                handler?.GetMethod("SetElement").Invoke(renderer, new object[] { element });
            }
            if (element is Picker picker && hooked.Add(picker))
                picker.FocusChangeRequested += (s, e) =>
                {
                    if (!openPickers.Contains(picker)) openPickers.Add(picker);
                    e.Result = true;
                };
            if (element is ListView) return;
            foreach (var child in Children(element)) Prepare(child);
        }

        VideoView VideoOf(MyVideoView view) =>
            renderers.TryGetValue(view, out object renderer) ? renderer.GetType().GetProperty("Control").GetValue(renderer) as VideoView : null;

        void Print(Element element)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Height <= 0)) return;
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(Text(label))) lines.Add(("\"" + Text(label).Replace("\n", "\n      ") + "\"", null));
                    return;
                case Button button:
                    lines.Add(("[" + (string.IsNullOrEmpty(button.Text) ? Under(button) : button.Text) + "]", _ => ((IButtonController)button).SendClicked()));
                    return;
                case Entry entry:
                    string text = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
                    lines.Add(($"entry \"{entry.Placeholder}\": {text}", value => entry.Text = value));
                    return;
                case Image image:
                    if (image.Source == null) return;
                    var tap = image.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    lines.Add(("image " + Describe(image.Source), tap == null ? (Action<string>)null : _ => tap.SendTapped(image)));
                    return;
                case MyVideoView video:
                    var native = VideoOf(video);
                    lines.Add(($"video {native?.VideoPath ?? video.FileSource} ({native?.State})", null));
                    return;
                case ListView list:
                    var items = (list.ItemsSource as System.Collections.IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                    for (int i = 0; i < items.Count; i++)
                    {
                        int row = i;
                        var cell = (ViewCell)list.TemplatedItems[row];
                        var texts = Descendants(cell.View).OfType<Label>().Where(l => l.IsVisible).Select(Text).Where(t => !string.IsNullOrEmpty(t));
                        lines.Add(("row: " + string.Join(" | ", texts), _ => list.NotifyRowTapped(row, cell)));
                    }
                    return;
                case Picker _:
                    return;
            }
            foreach (var child in Children(element)) Print(child);
        }

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(Children(element).SelectMany(Descendants));

        static string Text(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        /// <summary>A button without text is named by the image it lies over.</summary>
        static string Under(Button button)
        {
            var image = (button.Parent as Layout)?.Children.OfType<Image>()
                .Where(i => i.Source != null && i.IsVisible && i.Bounds.IntersectsWith(button.Bounds))
                .OrderBy(i => i.Width * i.Height).FirstOrDefault();
            return image == null ? "button" : "button over " + Describe(image.Source);
        }

        static string Describe(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File + (File.Exists(file.File) ? " (file)" : " (no file)");
                case UriImageSource uri:
                    return uri.Uri.ToString();
                case StreamImageSource stream:
                    return ResourceName(stream.Stream) ?? "resource";
                default:
                    return source.ToString();
            }
        }

        /// <summary>The resource name that the stream's loader closes over.</summary>
        static string ResourceName(Delegate loader)
        {
            var target = loader?.Target;
            foreach (var field in target?.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? new FieldInfo[0])
            {
                object value = field.GetValue(target);
                string name = value as string ?? ResourceName(value as Delegate);
                if (name != null) return name;
            }
            return null;
        }

        static string Folder([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>phone [server address] [data folder]: the data folder is the app's HOME.</summary>
        public static void Main(string[] args)
        {
            string home = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Folder(), "home"));
            Environment.SetEnvironmentVariable("HOME", home);
            // The screen goes to standard output; what the app logs, to standard error.
            var screen = Console.Out;
            Console.SetOut(Console.Error);
            var phone = new Phone(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
            screen.WriteLine(phone.Show());
            string command;
            while ((command = Console.ReadLine()) != null && command.Trim() != "quit")
                screen.WriteLine(command.Trim() == "show" ? phone.Show() : phone.Do(command));
        }
    }
}
