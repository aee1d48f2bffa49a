// The device stand-in: a console program that does the phone's part and no more. It installs
// the Essentials services (Phone.cs) and a main thread (UiLoop.cs), starts the app as Android
// does (MainApplication -> MauiProgram.CreateMauiApp() -> App -> MainActivity's window), prints
// the screen after each command and takes typed (or piped) commands; HELP lists them.
using System.Collections;
using System.Reflection;
using Android.Runtime;
using CabClients;
using CabClients.AppModel;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Platform;
using AndroidX.Core.App;
using CabClients.Platforms.Android.Services;
using Firebase.Messaging;

namespace DeviceStandIn
{
    public class Device
    {
        const string Help = "commands: type NAME TEXT | tap NAME-or-TEXT | check TEXT | open FLYOUT-TITLE | back | ok | cancel"
            + " | row N ACTION-or-BUTTON | select N | gps LAT LNG | photo FILE | token TEXT | push TITLE | BODY | KEY=VALUE ... | quit (an empty line shows the screen again)";

        public UiLoop Ui { get; } = new UiLoop();
        public Phone Phone { get; }
        int soundsShown, notesShown;

        public Device(string folder, string serverUrl)
        {
            Phone = new Phone(folder);
            Phone.Install(Ui);
            // Unlike fixed office addresses, each office here is a path under the given server, so
            // SetServer runs its usual logic while all requests reach that one server.
            AppConfigModel.UrlOffices = new[] { 0, 1, 2 }.Select(i => $"{serverUrl.TrimEnd('/')}/office{i}/").ToArray();
            AppConfigModel.UrlDirections = serverUrl.TrimEnd('/') + "/";
            MauiProgram.SetServer(AppConfigModel.Index);
        }

        public static void Run(string[] args)
        {
            string Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            string folder = Arg("--folder") ?? Path.Combine(Path.GetTempPath(), "cabclients-device");
            string server = Arg("--server");
            if (server == null)
            {
                server = OfficeStandIn.OfficeServer.DefaultUrl;
                OfficeStandIn.OfficeServer.Create(server, Path.Combine(folder, "office")).StartAsync().Wait();
            }
            var device = new Device(folder, server);
            device.Start();
            Console.WriteLine(Help);
            while (true)
            {
                Console.WriteLine(device.Screen());
                Console.Write("> ");
                string line = Console.ReadLine();
                if (line == null || line.Trim() == "quit")
                    return;
                Console.WriteLine(device.Command(line));
            }
        }

        /// <summary>Starts the app as Android does: the application object, then the launcher activity.</summary>
        public void Start()
        {
            Ui.Run(() =>
            {
                // Android makes the application object through its runtime and calls OnCreate
                // itself. Here the application is built with a zero handle and OnCreate is called
                // directly. The activity's protected OnCreate is then invoked by reflection with a
                // null bundle, as on a fresh launch.
                new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
                typeof(MainActivity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(new MainActivity(), new object[] { null });
            });
            Settle();
        }

        public Shell Shell => Ui.Run(() => Application.Current?.Windows.FirstOrDefault()?.Page as Shell);
        /// <summary>The page shown; a flyout page is made when first shown, as the platform does.</summary>
        public Page Page => Ui.Run(() =>
        {
            // When Shell's CurrentPage is still null, GetOrCreateContent builds the flyout item's
            // page here instead of waiting for a platform to show it.
            Page page = Shell?.CurrentPage ?? ((IShellContentController)Shell?.CurrentItem?.CurrentItem?.CurrentItem)?.GetOrCreateContent();
            if (page != null)
                GiveMapsHandlers(page);
            return page;
        });

        /// <summary>A map shown gets its handler through the app's MauiContext, as the platform gives it.</summary>
        void GiveMapsHandlers(Page page)
        {
            IMauiContext context = ((IElement)Application.Current.Windows[0]).Handler?.MauiContext;
            foreach (var map in Tree(page).OfType<Microsoft.Maui.Controls.Maps.Map>().Where(m => m.Handler == null))
                map.ToHandler(context);
        }
        public Popup Popup { get { lock (Popup.Open) return Popup.Open.LastOrDefault(); } }

        /// <summary>The alert waiting for an answer on any page of the app, or null.</summary>
        public AlertArguments Alert => Ui.Run(() => PendingAlert()?.Args);

        IEnumerable<Page> Pages()
        {
            Shell shell = Application.Current?.Windows.FirstOrDefault()?.Page as Shell;
            if (shell == null)
                return Enumerable.Empty<Page>();
            return new Page[] { shell }
                .Concat(shell.Navigation.NavigationStack).Concat(shell.Navigation.ModalStack)
                .Concat(shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items).Select(c => ((IShellContentController)c).Page))
                .Where(p => p != null).Distinct();
        }

        (List<Action> List, Action Action, AlertArguments Args)? PendingAlert()
        {
            FieldInfo pendingField = typeof(Page).GetField("_pendingActions", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Page page in Pages())
                if (pendingField.GetValue(page) is List<Action> list)
                    foreach (Action action in list)
                        foreach (FieldInfo field in action.Target?.GetType().GetFields() ?? Array.Empty<FieldInfo>())
                            if (field.GetValue(action.Target) is AlertArguments args)
                                return (list, action, args);
            return null;
        }

        /// <summary>Answers the pending alert with its accept (true) or cancel (false) button.</summary>
        public string Answer(bool accept) => Ui.Run(() =>
        {
            var alert = PendingAlert();
            if (alert == null)
                return "no alert";
            alert.Value.List.Remove(alert.Value.Action);
            // On a device the alert resolves when a button is tapped. Here the pending action is
            // dropped and the result set directly. An alert with no accept button always gives
            // false, as its single button would.
            alert.Value.Args.SetResult(accept && alert.Value.Args.Accept != null);
            return "";
        });

        /// <summary>The x:Name fields of a XAML page or popup, by name.</summary>
        static Dictionary<string, Element> Names(object owner) =>
            owner == null ? new Dictionary<string, Element>() :
            owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Where(f => typeof(Element).IsAssignableFrom(f.FieldType) && !f.Name.StartsWith('<') && f.GetValue(owner) != null)
                .ToDictionary(f => f.Name, f => (Element)f.GetValue(owner));

        static IEnumerable<Element> Tree(Element root) =>
            new[] { root }.Concat(((IVisualTreeElement)root).GetVisualChildren().OfType<Element>().SelectMany(Tree));

        static string TextOf(Element e) => e switch
        {
            Button b => b.Text,
            RadioButton r => r.Content?.ToString(),
            ImageButton i => (i.Source as FileImageSource)?.File,
            _ => null,
        };

        /// <summary>Finds a control on the top popup, else on the page, by x:Name or by its text.</summary>
        public Element Find(string nameOrText) => Ui.Run(() =>
        {
            Element top = (Element)Popup ?? Page;
            if (top == null)
                return null;
            return Names(top).GetValueOrDefault(nameOrText)
                ?? Tree(top).FirstOrDefault(e => TextOf(e) == nameOrText);
        });

        public string Type(string name, string text) => Ui.Run(() =>
        {
            if (Find(name) is not InputView input)
                return "no entry " + name;
            input.Text = text;
            return "";
        });

        public string Tap(string nameOrText) => Ui.Run(() => Find(nameOrText) is Element e ? Tap(e) : "nothing to tap: " + nameOrText);

        static string Tap(Element element)
        {
            switch (element)
            {
                case Button b: b.SendClicked(); return "";
                case ImageButton i: i.SendClicked(); return "";
                case RadioButton r: r.IsChecked = true; return "";
                default: return "nothing to tap: " + element;
            }
        }

        public string Open(string title) => Ui.Run(() =>
        {
            ShellContent content = Shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items).FirstOrDefault(c => c.Title == title);
            if (content == null)
                return "no flyout item " + title;
            _ = Shell.GoToAsync("//" + content.Route);
            return "";
        });

        /// <summary>The cells of the page's list, as the platform realizes them.</summary>
        public IReadOnlyList<Cell> Rows => Ui.Run(() =>
            Page == null ? Array.Empty<Cell>() :
            (IReadOnlyList<Cell>)Tree(Page).OfType<ListView>().Select(l => ((ITemplatedItemsView<Cell>)l).TemplatedItems)
                .FirstOrDefault()?.ToList() ?? Array.Empty<Cell>());

        /// <summary>Runs a row's context action (as a long press offers it) or taps a button in the row.</summary>
        public string RowAction(int row, string action) => Ui.Run(() =>
        {
            Cell cell = Rows.ElementAtOrDefault(row);
            MenuItem item = cell?.ContextActions.FirstOrDefault(m => m.Text == action);
            if (item != null)
                ((IMenuItemController)item).Activate();
            else if (cell is ViewCell v && Tree(v.View).FirstOrDefault(e => TextOf(e) == action) is Element button)
                return Tap(button);
            else
                return $"no action {action} on row {row}";
            return "";
        });

        /// <summary>Chooses a row of the page's list.</summary>
        public string Select(int row) => Ui.Run(() =>
        {
            Cell cell = Rows.ElementAtOrDefault(row);
            if (cell == null)
                return "no row " + row;
            Tree(Page).OfType<ListView>().First().SelectedItem = cell.BindingContext;
            return "";
        });

        /// <summary>Runs one typed command; returns what went wrong, if anything.</summary>
        public string Command(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Rest(int from) => string.Join(' ', words.Skip(from));
            string result;
            try
            {
                result = words.FirstOrDefault()?.ToLower() switch
                {
                    null => "",
                    "type" => Type(words[1], Rest(2)),
                    "tap" or "check" => Tap(Rest(1)),
                    "open" => Open(Rest(1)),
                    "back" => Ui.Run(() => { _ = Shell.Navigation.PopAsync(); return ""; }),
                    "ok" => Answer(true),
                    "cancel" => Answer(false),
                    "row" => RowAction(int.Parse(words[1]), Rest(2)),
                    "select" => Select(int.Parse(words[1])),
                    "gps" => Gps(double.Parse(words[1]), double.Parse(words[2])),
                    "photo" => Photo(Rest(1)),
                    "token" => Firebase(service => service.OnNewToken(Rest(1))),
                    "push" => Push(Rest(1)),
                    _ => Help,
                };
            }
            catch (Exception ex) { result = ex.Message; }
            Settle();
            return result;
        }

        /// <summary>Waits, as a person does, until the app is idle and its spinner is gone or it asks something.</summary>
        public void Settle()
        {
            // Commands block here until the app is idle and no spinner shows, or an alert waits,
            // for at most 15 seconds.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                Ui.Settle();
                _ = Page;
                Ui.Settle();
            }
            while (Popup is CabClients.AppViews.SpinnerPopup && Alert == null && clock.ElapsedMilliseconds < 15000);
        }

        /// <summary>Delivers to the app's FirebaseService, on a thread of its own as Firebase does.</summary>
        static string Firebase(Action<FirebaseService> deliver)
        {
            // Firebase calls the service on a worker thread without anyone waiting. Here the call
            // is waited for, so a command returns only after the app has handled the message.
            Task.Run(() => deliver(new FirebaseService())).Wait();
            return "";
        }

        /// <summary>Delivers a message "TITLE | BODY | KEY=VALUE ...".</summary>
        static string Push(string text)
        {
            string[] parts = text.Split('|');
            var data = parts.Skip(2).SelectMany(p => p.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.ElementAtOrDefault(1) ?? "");
            return Firebase(service => service.OnMessageReceived(new RemoteMessage(parts[0].Trim(), parts.ElementAtOrDefault(1)?.Trim(), data)));
        }

        string Gps(double lat, double lng)
        {
            Phone.Position = new Location(lat, lng);
            return "";
        }

        string Photo(string file)
        {
            Phone.NextPhoto = Path.GetFullPath(file);
            return File.Exists(Phone.NextPhoto) ? "" : "no file " + file;
        }

        /// <summary>The screen as text: page, its controls, list rows, open popups and a pending alert.</summary>
        public string Screen() => Ui.Run(() =>
        {
            var text = new System.Text.StringBuilder();
            Page page = Page;
            text.AppendLine($"==== {page?.Title} ({page?.GetType().Name}) ====");
            if (page != null)
                Describe(page, text);
            foreach (Popup popup in Popup.Open.ToList())
            {
                text.AppendLine($"---- popup {popup.GetType().Name} ----");
                Describe(popup, text);
            }
            lock (Plugin.Maui.Audio.AudioManager.Played)
                foreach (string sound in Plugin.Maui.Audio.AudioManager.Played.Skip(soundsShown))
                    text.AppendLine("(sound " + sound + ")");
            soundsShown = Plugin.Maui.Audio.AudioManager.Played.Count;
            lock (NotificationManagerCompat.Posted)
                foreach (var (id, note) in NotificationManagerCompat.Posted.Skip(notesShown))
                    text.AppendLine($"(notification {id}: {note.Title} - {note.Text}, opens {note.ContentIntent?.Intent.Component?.Name}"
                        + string.Concat(note.ContentIntent?.Intent.Extras.Select(e => $" {e.Key}={e.Value}") ?? []) + ")");
            notesShown = NotificationManagerCompat.Posted.Count;
            AlertArguments alert = PendingAlert()?.Args;
            if (alert != null)
                text.AppendLine($"**** ALERT {alert.Title}: {alert.Message} " + (alert.Accept == null ? $"[ok: {alert.Cancel}]" : $"[ok: {alert.Accept}] [cancel: {alert.Cancel}]"));
            return text.ToString();
        });

        void Describe(Element root, System.Text.StringBuilder text)
        {
            var names = Names(root).ToDictionary(p => p.Value, p => p.Key);
            foreach (Element e in Tree(root))
            {
                string name = names.GetValueOrDefault(e, "");
                switch (e)
                {
                    case Label l when e.Parent is not ViewCell && !(e.Parent?.Parent is ViewCell): text.AppendLine($"  label {name}: {l.Text}"); break;
                    case InputView i: text.AppendLine($"  entry {name}: {i.Text}" + (i.IsReadOnly ? " (read only)" : "")); break;
                    case Button b: text.AppendLine($"  button {name}: [{b.Text}]"); break;
                    case ImageButton ib: text.AppendLine($"  imagebutton {name}: [{TextOf(ib)}]"); break;
                    case RadioButton r: text.AppendLine($"  radio ({r.Content})" + (r.IsChecked ? " [x]" : " [ ]")); break;
                    case ListView: DescribeRows(text); break;
                    case Microsoft.Maui.Controls.Maps.Map m when m.Handler is IMapHandler h:
                        foreach (var marker in h.Map.Markers.ToList())
                            text.AppendLine($"  marker {marker.Title} at {marker.Position?.Latitude}, {marker.Position?.Longitude} icon {marker.Icon?.Bitmap.Name}");
                        break;
                }
            }
        }

        void DescribeRows(System.Text.StringBuilder text)
        {
            int n = 0;
            foreach (Cell cell in Rows)
            {
                string labels = cell is ViewCell v ? string.Join(" | ", Tree(v.View).OfType<Label>().Select(l => l.Text)) : cell.ToString();
                string actions = string.Join(", ", cell.ContextActions.Select(m => m.Text));
                text.AppendLine($"  row {n++}: {labels}" + (actions == "" ? "" : $"  (actions: {actions})"));
            }
        }
    }
}
