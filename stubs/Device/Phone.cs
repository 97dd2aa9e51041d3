// Phone stand-in: the phone itself. It launches Alrerel's MainActivity as Android does, on one UI thread, shows the screen as
// numbered text and carries out what the user types (tap, type, pick, toggle, clear, longpress, pull, back, menu, answer, wait,
// gps, restart). Its devices
// (settings, permissions, GPS, dialer, dialogs, camera, speaker, microphone, browser, push token, log, the app's data folder)
// are fresh for each phone, as for a newly installed app; pass the settings of an earlier phone (or restart) to start the app
// again with its data. While it runs, the app's console output and error go to the phone's log, as on Android.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Acr.Settings;
using Acr.UserDialogs;
using Alrerel.Core;
using Alrerel.Droid;
using Alrerel.Droid.Services;
using Alrerel.Settings;
using Alrerel.ViewModels;
using Android.Views;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Alrerel.Device
{
    /// <summary>
    /// Unlike a real device, the phone carries out each command and then counts Alrerel as settled
    /// only once the UI queue, the background scheduler and HTTP work have stayed quiet for a fixed
    /// time, something Android never waits for. Dialing, opening links, toasts, logged errors and
    /// permission questions become text lines in Events rather than being carried out. A permission
    /// request stays open until an answer or back command settles it.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public const string Commands = "tap N (0: the bar's < or ≡) | type N text | pick N option | toggle N | clear N | longpress LAT LON | pull | back | menu (opens or closes it) | answer TEXT | wait | gps LAT LON | gps off | restart | screen | quit";

        private static readonly TimeSpan _quiet = TimeSpan.FromMilliseconds(150);
        // A wait lets the app's own delays (a search runs once typing has paused for up to a second) run out too.
        private static readonly TimeSpan _settled = TimeSpan.FromMilliseconds(1500);
        private readonly object _sync = new object();
        private readonly Looper _looper;
        private readonly List<string> _events = new List<string>();
        private readonly List<Exception> _crashes = new List<Exception>();
        private readonly List<(Permission Permission, TaskCompletionSource<PermissionStatus> Answer)> _requests =
            new List<(Permission, TaskCompletionSource<PermissionStatus>)>();
        private readonly TextWriter _consoleOut = Console.Out;
        private readonly TextWriter _consoleError = Console.Error;
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private int _eventsTaken;
        private IScheduler _mainScheduler;
        private IScheduler _taskpoolScheduler;

        public Phone(SettingsImpl settings = null)
        {
            Settings = settings ?? new SettingsImpl();
            Permissions.RequestHandler = Ask;
            // Each new phone reports the same fixed position until a gps command changes it,
            // unlike a real device, which reports where it is.
            Gps.CurrentPosition = new Position(40.7128, -74.0060);
            FreshProcess(settings == null);
            _looper = new Looper(Crash);
        }

        public SettingsImpl Settings { get; }

        public PermissionsImplementation Permissions { get; } = new PermissionsImplementation();

        public GeolocatorImplementation Gps { get; } = new GeolocatorImplementation();

        public MessagingImplementation Messaging { get; } = new MessagingImplementation();

        public UserDialogsImpl Dialogs { get; } = new UserDialogsImpl();

        public MediaImplementation Camera { get; } = new MediaImplementation();

        public MainActivity Activity { get; private set; }

        // The app's private files (its LocalApplicationData folder).
        public static string DataDirectory { get; } = Path.Combine(Path.GetTempPath(), "alrerel-phone", "data");

        // What the phone did for the app ("[phone] calling 911", "[browser] https://...", "[toast] ...", "[crash] ..."), oldest first.
        public IReadOnlyList<string> Events
        {
            get
            {
                lock (_sync)
                {
                    return _events.ToList();
                }
            }
        }

        // Exceptions nobody caught on the UI thread (on a real phone the app would have crashed).
        public IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (_sync)
                {
                    return _crashes.ToList();
                }
            }
        }

        public void Start()
        {
            BackgroundWork.WatchHttp();
            Listen(true);
            _mainScheduler = RxApp.MainThreadScheduler;
            _taskpoolScheduler = RxApp.TaskpoolScheduler;
            // On a phone RxApp's schedulers are the process's; under a test runner ReactiveUI would keep them per thread.
            ModeDetector.OverrideModeDetector(new PhoneMode());
            Launch();
        }

        // Alrerel starts as a new process on this phone.
        private void Launch()
        {
            _looper.Invoke(() =>
            {
                Xamarin.Forms.Device.MainThreadContext = _looper;
                Alrerel.Core.Config.SetEnvironemnt(Alrerel.Core.EnvironmentType.Cloud);
                // Popups a former app in this process left behind are gone, as in a new process.
                foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
                {
                    PopupNavigation.Instance.RemovePageAsync(popup, false);
                }
                RxApp.MainThreadScheduler = new SynchronizationContextScheduler(_looper);
                RxApp.TaskpoolScheduler = BackgroundWork.Counting(TaskPoolScheduler.Default);
                RxApp.DefaultExceptionHandler = Observer.Create<Exception>(Crash);
                Activity = new MainActivity();
                _looper.Idle = Activity.DrawFrame;
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
            });
            WaitIdle();
        }

        public string Screen() => _looper.Invoke(() => Read().Text);

        // Carries out one typed command and waits until the app has settled; returns the phone's reply ("" when none).
        public string Do(string command)
        {
            var words = (command ?? "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length == 0 ? "" : words[0].ToLowerInvariant();
            var rest = words.Length > 1 ? words[1].Trim() : "";
            string reply;
            try
            {
                // A restart closes Alrerel as the phone does when it ends the process, then starts it again with the data it stored.
                if (verb == "restart")
                {
                    Stop();
                    FreshProcess(false);
                    Launch();
                    return "";
                }
                reply = _looper.Invoke(() => Execute(verb, rest));
            }
            catch (CommandException ex)
            {
                reply = ex.Message;
            }
            catch (Exception ex)
            {
                Crash(ex);
                reply = "";
            }
            if (verb != "screen")
            {
                WaitIdle(verb == "wait" ? TimeSpan.FromSeconds(30) : (TimeSpan?)null, verb == "wait" ? _settled : _quiet);
            }
            return reply;
        }

        // True once nothing is queued or running on the UI thread, in the app's background scheduler or over HTTP for a moment.
        public bool WaitIdle(TimeSpan? timeout = null, TimeSpan? quiet = null)
        {
            var quietFor = (quiet ?? _quiet).TotalMilliseconds;
            var deadline = Environment.TickCount64 + (long)(timeout ?? TimeSpan.FromSeconds(10)).TotalMilliseconds;
            var quietSince = -1L;
            while (Environment.TickCount64 < deadline)
            {
                var now = Environment.TickCount64;
                if (_looper.Pending > 0 || BackgroundWork.Running > 0)
                {
                    quietSince = -1;
                }
                else if (quietSince < 0)
                {
                    quietSince = now;
                }
                else if (now - quietSince >= quietFor && now - _looper.LastActivity >= quietFor)
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        // Waits until the screen satisfies the condition.
        public bool WaitFor(Func<string, bool> screen, TimeSpan? timeout = null)
        {
            var deadline = Environment.TickCount64 + (long)(timeout ?? TimeSpan.FromSeconds(10)).TotalMilliseconds;
            while (!screen(Screen()))
            {
                if (Environment.TickCount64 > deadline)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        // Runs code on the UI thread (to read the app's state as it is).
        public T Run<T>(Func<T> action) => _looper.Invoke(action);

        public void Run(Action action) => _looper.Invoke(action);

        // The events since the last call.
        public IReadOnlyList<string> TakeNewEvents()
        {
            lock (_sync)
            {
                var taken = _events.Skip(_eventsTaken).ToList();
                _eventsTaken = _events.Count;
                return taken;
            }
        }

        public void Dispose()
        {
            Stop();
            Listen(false);
            if (Console.Error != _consoleError)
            {
                Console.Error.Dispose();
            }
            Console.SetOut(_consoleOut);
            Console.SetError(_consoleError);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            if (Xamarin.Forms.Device.MainThreadContext == _looper)
            {
                Xamarin.Forms.Device.MainThreadContext = null;
            }
            Application.Current = null;
            if (_mainScheduler != null)
            {
                RxApp.MainThreadScheduler = _mainScheduler;
                RxApp.TaskpoolScheduler = _taskpoolScheduler;
            }
            _looper.Dispose();
        }

        // Alrerel closes; what it still has under way finishes first, so nothing of it runs on in the next app.
        private void Stop()
        {
            try
            {
                WaitIdle(TimeSpan.FromSeconds(5));
                _looper.Invoke(() =>
                {
                    if (Activity != null)
                    {
                        var tokenHandler = Activity.CompositionRoot?.ResolveTokenHandler();
                        tokenHandler?.StopWatching();
                        MessagingCenter.Unsubscribe<BaseViewModel>(tokenHandler, "ReAuthorizeNotifications");
                        if (!Activity.IsFinishing)
                        {
                            Close();
                        }
                    }
                    foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
                    {
                        PopupNavigation.Instance.RemovePageAsync(popup, false);
                    }
                });
                WaitIdle(TimeSpan.FromSeconds(5));
            }
            catch (Exception ex)
            {
                Crash(ex);
            }
        }

        // As a new process: the plug-ins' and the app's statics start over, on this phone's devices.
        private void FreshProcess(bool newInstall)
        {
            CrossSettings.Current = Settings;
            CrossPermissions.Current = Permissions;
            CrossGeolocator.Current = Gps;
            CrossMessaging.Current = Messaging;
            CrossConnectivity.Current = new Plugin.Connectivity.ConnectivityImplementation();
            CrossMedia.Current = Camera;
            UserDialogs.Instance = Dialogs;
            if (newInstall)
            {
                Firebase.Iid.FirebaseInstanceId.Instance = new Firebase.Iid.FirebaseInstanceId();
                if (Directory.Exists(DataDirectory))
                {
                    Directory.Delete(DataDirectory, true);
                }
            }
            Directory.CreateDirectory(DataDirectory);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDirectory);
            Console.SetOut(new LogcatWriter("mono-stdout"));
            Console.SetError(new LogcatWriter("mono-stderr"));
            Java.Util.Locale.Default = new Java.Util.Locale("en", "US");
            AndroidX.Core.App.NotificationManagerCompat.Enabled = true;
            Android.Media.AudioRecord.HearsTone = true;
            // The log is cleared at every start, restart included, unlike Android, where the log
            // buffer outlives an app's process.
            Java.Lang.Runtime.GetRuntime().Exec("logcat -c");
            Application.Current = null;
            MessagingCenter.ClearSubscribers();
            Locator.SetLocator(new ModernDependencyResolver());
            Locator.CurrentMutable.InitializeSplat();
            Locator.CurrentMutable.InitializeReactiveUI();
            IdentityContext.Clear(new UserSettings(new SettingsImpl(), new AccountStore(new SettingsImpl())));
            Config.SetEnvironemnt(EnvironmentType.Cloud);
        }

        private void Listen(bool on)
        {
            if (on)
            {
                Xamarin.Essentials.Launcher.UriOpened += OnUriOpened;
                Android.Content.Context.ActivityStarted += OnActivityStarted;
                Android.Media.MediaPlayer.Speaker += OnSpeaker;
                Android.Media.AudioRecord.Microphone += OnMicrophone;
                Android.Util.Log.Written += OnLog;
                Messaging.Performed += OnMessaging;
                Dialogs.Shown += OnDialog;
                Camera.PhotoTaken += OnPhoto;
                Permissions.AppSettingsOpened += OnAppSettings;
            }
            else
            {
                Xamarin.Essentials.Launcher.UriOpened -= OnUriOpened;
                Android.Content.Context.ActivityStarted -= OnActivityStarted;
                Android.Media.MediaPlayer.Speaker -= OnSpeaker;
                Android.Media.AudioRecord.Microphone -= OnMicrophone;
                Android.Util.Log.Written -= OnLog;
                Messaging.Performed -= OnMessaging;
                Dialogs.Shown -= OnDialog;
                Camera.PhotoTaken -= OnPhoto;
                Permissions.AppSettingsOpened -= OnAppSettings;
            }
        }

        private void OnUriOpened(object sender, Uri uri) => Event(uri.Scheme.StartsWith("http") ? $"[browser] {uri}" : $"[open] {uri}");

        private void OnActivityStarted(object sender, Android.Content.Intent intent) =>
            Event(intent.Action.StartsWith("android.settings") ? $"[settings] {intent}" : $"[intent] {intent}");

        private void OnSpeaker(object sender, string what) => Event("[speaker] " + what);

        private void OnMicrophone(object sender, bool recording) => Event(recording ? "[mic] recording" : "[mic] stopped");

        private void OnLog(object sender, string line)
        {
            if (line.Contains(" E/"))
            {
                var first = line.Split('\n')[0];
                Event("[log] " + (first.Length > 200 ? first.Substring(0, 200) + "..." : first));
            }
        }

        private void OnMessaging(object sender, MessagingAction action) => Event(action.ToString());

        private void OnDialog(object sender, Dialog dialog)
        {
            if (dialog.Kind == DialogKind.Toast)
            {
                Event("[toast] " + dialog.Message);
            }
        }

        private void OnPhoto(object sender, Plugin.Media.Abstractions.MediaFile file) => Event("[camera] photo " + file.Path);

        private void OnAppSettings(object sender, EventArgs e) => Event("[settings] app settings");

        private Task<PermissionStatus> Ask(Permission permission)
        {
            var answer = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_sync)
            {
                _requests.Add((permission, answer));
            }
            Event($"[permission] Alrerel asks for {permission}");
            return answer.Task;
        }

        private void Event(string line)
        {
            lock (_sync)
            {
                _events.Add(line);
            }
        }

        private void Crash(Exception ex)
        {
            lock (_sync)
            {
                _crashes.Add(ex);
            }
            Event($"[crash] {ex.GetType().Name}: {ScreenReader.Flat(ex.Message)}");
        }

        private ScreenText Read()
        {
            List<string> requests;
            lock (_sync)
            {
                requests = _requests.Select(r => r.Permission.ToString()).ToList();
            }
            return ScreenReader.Read(Application.Current, Activity != null && !Activity.IsFinishing, Dialogs.Open, requests);
        }

        private string Execute(string verb, string rest)
        {
            var args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "screen":
                case "wait":
                    return "";
                case "tap":
                    return Tap(Item(args));
                case "type":
                    return Type(Item(args), args.Length > 1 ? args[1] : "");
                case "pick":
                    return Pick(args);
                case "toggle":
                    return Item(args).Target is Switch toggle ? Toggle(toggle) : throw new CommandException("that is not a switch");
                case "clear":
                    if (!(Item(args).Target is Entry entry && Native(entry) is AView field))
                    {
                        throw new CommandException("that is not an entry");
                    }
                    var hit = HitTarget(entry);
                    if (hit != entry)
                    {
                        return Press(hit);
                    }
                    // A finger on the entry's right end, where its ✕ shows.
                    Touch(field, null, field.Width - 1);
                    return "";
                case "longpress":
                    return LongPress(rest);
                case "pull":
                    var list = Read().Shown.OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled) ?? throw new CommandException("no list on the screen refreshes by pulling");
                    list.SendRefreshing();
                    return "";
                case "back":
                    return Back();
                case "menu":
                    return Menu();
                case "answer":
                    return Answer(rest);
                case "gps":
                    return SetGps(rest);
                default:
                    throw new CommandException("commands: " + Commands);
            }
        }

        private ScreenItem Item(string[] args)
        {
            if (args.Length == 0 || !int.TryParse(args[0], out var number))
            {
                throw new CommandException("which item? give its number");
            }
            var item = Read().Items.FirstOrDefault(i => i.Number == number) ?? throw new CommandException($"there is no item {number} on the screen");
            if (item.Covered)
            {
                throw new CommandException($"item {number} is covered: answer the dialog or close the popup first");
            }
            return item;
        }

        private string Tap(ScreenItem item)
        {
            switch (item.Target)
            {
                case ToolbarItem tool:
                    tool.Activate();
                    return "";
                case NavigationPage navigation:
                    // The toolbar (the renderer's first child) has the navigation button first.
                    var toolbar = (ViewGroup)((ViewGroup)Platform.GetRenderer(navigation)).GetChildAt(0);
                    Touch(toolbar.GetChildAt(0), null);
                    return "";
                case Row row:
                    return TapRow(row.List, row.Cell);
                default:
                    return Press(HitTarget((VisualElement)item.Target));
            }
        }

        // What a tap at the element reaches: a shown element over it in the same grid cell takes the tap (unless input-transparent,
        // or an activity indicator that is not running: Android hides it).
        private static VisualElement HitTarget(VisualElement element)
        {
            var target = element;
            for (Element node = element; node.Parent is Xamarin.Forms.View parent; node = parent)
            {
                if (parent is Grid grid && node is Xamarin.Forms.View child)
                {
                    var cover = grid.Children.Skip(grid.Children.IndexOf(child) + 1)
                        .LastOrDefault(s => !s.InputTransparent && !(s is ActivityIndicator idle && !idle.IsRunning) && ScreenReader.OnScreen(s) && Overlap(child, s));
                    if (cover != null)
                    {
                        target = cover;
                    }
                }
            }
            return target;
        }

        private static bool Overlap(BindableObject a, BindableObject b)
        {
            bool Spans(int start, int span, int otherStart, int otherSpan) => start < otherStart + otherSpan && otherStart < start + span;

            return Spans(Grid.GetRow(a), Grid.GetRowSpan(a), Grid.GetRow(b), Grid.GetRowSpan(b))
                && Spans(Grid.GetColumn(a), Grid.GetColumnSpan(a), Grid.GetColumn(b), Grid.GetColumnSpan(b));
        }

        // The first of the element and its parents that takes a tap gets it (an input-transparent one passes it on), as the touch would on the phone.
        private string Press(VisualElement target)
        {
            for (Element e = target; e != null; e = e.Parent)
            {
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    return TapRow(list, cell);
                }
                if (!(e is Xamarin.Forms.View view))
                {
                    break;
                }
                if (view.InputTransparent)
                {
                    continue;
                }
                if (!view.IsEnabled)
                {
                    return "it is disabled";
                }
                switch (view)
                {
                    case Button button:
                        Touch(Native(button), () => button.SendClicked());
                        return "";
                    case SearchBar search:
                        Focus(search);
                        if (Native(search) is Android.Widget.SearchView searchView)
                        {
                            searchView.SetQuery(searchView.Query, true);
                        }
                        else
                        {
                            search.OnSearchButtonPressed();
                        }
                        return "";
                    case InputView input:
                        Focus(input);
                        return "";
                    case Switch toggle:
                        return Toggle(toggle);
                    case Picker picker:
                        return "choose with: pick N option (" + string.Join(" | ", picker.Items) + ")";
                }
                // Every tap recognizer of the view gets the tap, as on Android.
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                {
                    taps.ForEach(tap => tap.SendTapped(view));
                    return "";
                }
            }
            return "nothing there reacts to a tap";
        }

        private static string TapRow(ListView list, Cell cell)
        {
            if (cell is ViewCell viewCell && viewCell.View?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
            {
                tap.SendTapped(viewCell.View);
            }
            else if (Native(list) is Android.Widget.ListView native)
            {
                var index = list.TemplatedItems.ToList().IndexOf(cell);
                // Android's list passes the tapped row's view here; this call passes null, so a
                // click handler that reads the clicked view gets none.
                native.PerformItemClick(null, index, index);
            }
            else
            {
                list.NotifyRowTapped(cell);
            }
            return "";
        }

        private string Type(ScreenItem item, string text)
        {
            switch (item.Target)
            {
                case InputView input when input.IsReadOnly || !input.IsEnabled:
                    return "it is read-only";
                case SearchBar search:
                    Focus(search);
                    if (Native(search) is Android.Widget.SearchView searchView)
                    {
                        searchView.SetQuery(text, false);
                    }
                    else
                    {
                        ((IElementController)search).SetValueFromRenderer(InputView.TextProperty, text);
                    }
                    return "";
                case InputView input:
                    Focus(input);
                    if (Native(input) is Android.Widget.TextView field)
                    {
                        field.Text = text;
                    }
                    else
                    {
                        ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, text);
                    }
                    return "";
                case Slider slider when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value):
                    value = Math.Max(slider.Minimum, Math.Min(slider.Maximum, value));
                    if (Native(slider) is Android.Widget.SeekBar seekBar)
                    {
                        // The finger drags the thumb to the value's place on the bar.
                        var range = slider.Maximum - slider.Minimum;
                        seekBar.Drag(range <= 0 ? 0 : (int)Math.Round((value - slider.Minimum) / range * seekBar.Max));
                    }
                    else
                    {
                        ((IElementController)slider).SetValueFromRenderer(Slider.ValueProperty, value);
                    }
                    return "";
                default:
                    throw new CommandException("you can type only into an entry, an editor, a search bar or (a number) a slider");
            }
        }

        private string Pick(string[] args)
        {
            if (args.Length > 1 && int.TryParse(args[0], out _) && Item(args).Target is Picker picker)
            {
                var index = Choose(picker.Items.ToList(), args[1]);
                ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                return "";
            }
            var option = string.Join(" ", args);
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? throw new CommandException("no picker or action sheet to pick from");
            var buttons = popup.Descendants().OfType<Button>().Where(ScreenReader.OnScreen).ToList();
            var button = buttons[Choose(buttons.Select(b => b.Text ?? "").ToList(), option)];
            Touch(Native(button), () => button.SendClicked());
            return "";
        }

        private static int Choose(IList<string> options, string wanted)
        {
            var exact = options.Select((o, i) => (o, i)).Where(x => string.Equals(x.o.Trim(), wanted.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            var loose = exact.Count > 0 ? exact : options.Select((o, i) => (o, i))
                .Where(x => x.o.IndexOf(wanted.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (loose.Count == 1 || exact.Count > 0)
            {
                return loose[0].i;
            }
            throw new CommandException($"pick one of: {string.Join(" | ", options)}");
        }

        private string Toggle(Switch toggle)
        {
            if (!toggle.IsEnabled)
            {
                return "it is disabled";
            }
            Touch(Native(toggle), () => ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled));
            return "";
        }

        private string Back()
        {
            (Permission Permission, TaskCompletionSource<PermissionStatus> Answer) request = default;
            lock (_sync)
            {
                if (_requests.Count > 0)
                {
                    request = _requests[_requests.Count - 1];
                    _requests.RemoveAt(_requests.Count - 1);
                }
            }
            if (request.Answer != null)
            {
                Event($"[permission] {request.Permission} denied");
                request.Answer.TrySetResult(PermissionStatus.Denied);
                return "";
            }
            var dialog = Dialogs.Current;
            if (dialog != null)
            {
                dialog.Cancel();
                return "";
            }
            if (Activity == null || Activity.IsFinishing)
            {
                return "Alrerel is not running";
            }
            Activity.OnBackPressed();
            if (Activity.IsFinishing)
            {
                Close();
                Event("[phone] Alrerel closed");
            }
            return "";
        }

        private void Close()
        {
            Activity.PerformPause();
            Activity.PerformStop();
            Activity.PerformDestroy();
        }

        private string Menu()
        {
            if (!(Application.Current?.MainPage is FlyoutPage flyout) || Application.Current.MainPage.Navigation.ModalStack.Any())
            {
                throw new CommandException("there is no menu on this screen");
            }
            // With the menu open it closes, as a tap beside the drawer does.
            var open = !flyout.IsPresented;
            if (Platform.GetRenderer(flyout) is AndroidX.DrawerLayout.Widget.DrawerLayout drawer)
            {
                if (open)
                {
                    drawer.OpenDrawer((int)GravityFlags.Left);
                }
                else
                {
                    drawer.CloseDrawer((int)GravityFlags.Left);
                }
            }
            else
            {
                flyout.IsPresented = open;
            }
            return "";
        }

        private string Answer(string text)
        {
            (Permission Permission, TaskCompletionSource<PermissionStatus> Answer) request = default;
            lock (_sync)
            {
                if (_requests.Count > 0)
                {
                    request = _requests[0];
                }
            }
            if (request.Answer != null)
            {
                var allow = text.Trim().ToLowerInvariant();
                if (allow != "allow" && allow != "deny")
                {
                    throw new CommandException("answer allow or deny");
                }
                lock (_sync)
                {
                    _requests.Remove(request);
                }
                Event($"[permission] {request.Permission} {(allow == "allow" ? "allowed" : "denied")}");
                request.Answer.TrySetResult(allow == "allow" ? PermissionStatus.Granted : PermissionStatus.Denied);
                return "";
            }
            var dialog = Dialogs.Current ?? throw new CommandException("no dialog is open");
            try
            {
                dialog.Answer(text);
            }
            catch (ArgumentException ex)
            {
                throw new CommandException(ex.Message);
            }
            return "";
        }

        private string SetGps(string rest)
        {
            var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1 && parts[0].Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                Gps.IsGeolocationEnabled = false;
                Gps.CurrentPosition = null;
                return "gps off";
            }
            if (parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                Gps.IsGeolocationEnabled = true;
                Gps.CurrentPosition = new Position(latitude, longitude);
                return FormattableString.Invariant($"gps at {latitude}, {longitude}");
            }
            throw new CommandException("gps LAT LON, or gps off");
        }

        // A long press on the map shown, at the place given.
        private string LongPress(string rest)
        {
            var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                throw new CommandException("longpress LAT LON");
            }
            var map = Read().Shown.OfType<Xamarin.Forms.Maps.Map>().FirstOrDefault() ?? throw new CommandException("there is no map on the screen");
            ((Xamarin.Forms.Maps.Android.MapRenderer)Platform.GetRenderer(map)).NativeMap.PerformLongClick(new Android.Gms.Maps.Model.LatLng(latitude, longitude));
            return "";
        }

        private static AView Native(VisualElement element)
        {
            var renderer = Platform.GetRenderer(element);
            return renderer?.GetType().GetProperties().FirstOrDefault(p => p.Name == "Control")?.GetValue(renderer) as AView;
        }

        // A finger on the native view (down, up; at x from its left); without one the element gets the platform's event.
        private static void Touch(AView view, Action withoutView, float x = 1)
        {
            if (view == null)
            {
                withoutView();
                return;
            }
            // Real touches carry the time they happened. These have time zero and sit one pixel
            // below the view's top, at x from its left, with down and up sent back to back.
            view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, 1, 0));
            view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, x, 1, 0));
        }

        private static void Focus(InputView input)
        {
            if (!input.IsFocused)
            {
                Touch(Native(input), () => input.Focus());
            }
        }

        private sealed class PhoneMode : IModeDetector
        {
            public bool? InUnitTestRunner() => false;
        }

        private sealed class CommandException : Exception
        {
            public CommandException(string message)
                : base(message)
            {
            }
        }
    }
}
