// Stand-in of Acr.UserDialogs: only the members Alrerel calls; dialogs wait for an answer from the phone stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);
        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);
        Task<TimePromptResult> TimePromptAsync(string title = null, TimeSpan? selectedTime = null, CancellationToken? cancelToken = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig config);
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public class AlertConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";

        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = DefaultOkText;
    }

    public class ConfirmConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";
        public static string DefaultCancelText { get; set; } = "Cancel";

        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = DefaultOkText;
        public string CancelText { get; set; } = DefaultCancelText;
        public Action<bool> OnAction { get; set; }
    }

    public class DatePromptConfig
    {
        public string Title { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public DateTime? MinimumDate { get; set; }
        public bool IsCancellable { get; set; } = true;
    }

    public class ToastConfig
    {
        public static TimeSpan DefaultDuration { get; set; } = TimeSpan.FromSeconds(2.5);

        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = DefaultDuration;
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }
        public DateTime SelectedDate { get; }
        public DateTime Value => SelectedDate;
    }

    public class TimePromptResult
    {
        public TimePromptResult(bool ok, TimeSpan selectedTime)
        {
            Ok = ok;
            SelectedTime = selectedTime;
        }

        public bool Ok { get; }
        public TimeSpan SelectedTime { get; }
        public TimeSpan Value => SelectedTime;
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
    }

    public enum DialogKind
    {
        Alert,
        Confirm,
        DatePrompt,
        TimePrompt,
        Loading,
        Toast
    }

    /// <summary>A dialog the app has shown. Open ones wait for <see cref="Answer"/> or <see cref="Cancel"/>.</summary>
    public sealed class Dialog
    {
        private readonly UserDialogsImpl _owner;
        private readonly Action<int, string> _respond;
        private readonly Action _cancel;

        internal Dialog(UserDialogsImpl owner, DialogKind kind, string title, string message, string[] buttons, string input,
            Action<int, string> respond, Action cancel)
        {
            _owner = owner;
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            Input = input;
            _respond = respond;
            _cancel = cancel;
        }

        public DialogKind Kind { get; }
        public string Title { get; internal set; }
        public string Message { get; }
        /// <summary>Button texts; the first is the accepting one, the second (if any) the cancelling one.</summary>
        public IReadOnlyList<string> Buttons { get; }
        /// <summary>Prompts: the value proposed by the picker (yyyy-MM-dd or HH:mm); answering its OK button picks it.</summary>
        public string Input { get; }
        public bool IsOpen { get; internal set; }
        /// <summary>The answer given (a button text or a typed value), or null while open or when cancelled.</summary>
        public string Answered { get; private set; }
        public bool Cancelled { get; private set; }

        /// <summary>Taps a button (by its text, any case) or, for a prompt, picks a typed date/time value.</summary>
        public void Answer(string text)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException($"The {Kind} dialog '{Title ?? Message}' is not open.");
            }
            var value = (text ?? string.Empty).Trim();
            var index = Buttons.ToList().FindIndex(b => string.Equals(b, value, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && Kind != DialogKind.DatePrompt && Kind != DialogKind.TimePrompt)
            {
                throw NotAnAnswer(value);
            }
            _respond(index, value);
            Answered = value;
            _owner.Close(this);
        }

        /// <summary>Dismisses the dialog (back button): an alert completes, a confirm answers false, a prompt answers Ok=false;
        /// a loading dialog only goes if it has a cancel action.</summary>
        public void Cancel()
        {
            if (!IsOpen || (Kind == DialogKind.Loading && _cancel == null))
            {
                return;
            }
            Cancelled = true;
            _cancel?.Invoke();
            _owner.Close(this);
        }

        internal ArgumentException NotAnAnswer(string value)
        {
            return new ArgumentException($"'{value}' is not an answer to the {Kind} dialog; answer one of: {string.Join(", ", Buttons)}"
                + (Kind == DialogKind.DatePrompt ? " or a date" : Kind == DialogKind.TimePrompt ? " or a time" : string.Empty));
        }

        public override string ToString()
        {
            var buttons = Buttons.Count == 0 ? string.Empty : " [" + string.Join("] [", Buttons) + "]";
            var input = Input == null ? string.Empty : " (" + Input + ")";
            var text = string.Join(" - ", new[] { Title, Message }.Where(t => !string.IsNullOrEmpty(t)));
            return $"{Kind}:{(text.Length == 0 ? string.Empty : " " + text)}{input}{buttons}";
        }
    }

    /// <summary>The in-memory dialogs of the phone stand-in: a screen lists <see cref="Open"/> and answers them.</summary>
    public class UserDialogsImpl : IUserDialogs
    {
        private readonly object _sync = new object();
        private readonly List<Dialog> _open = new List<Dialog>();
        private readonly List<Dialog> _shown = new List<Dialog>();
        private ProgressDialog _loading;

        /// <summary>Raised (on the calling thread) for every dialog shown, toasts included.</summary>
        public event EventHandler<Dialog> Shown;

        /// <summary>Raised when an open dialog is answered, cancelled or hidden.</summary>
        public event EventHandler<Dialog> Closed;

        /// <summary>Dialogs waiting for an answer (loading dialogs until hidden), oldest first.</summary>
        public IReadOnlyList<Dialog> Open
        {
            get
            {
                lock (_sync)
                {
                    return _open.ToList();
                }
            }
        }

        /// <summary>Every dialog and toast shown so far, oldest first.</summary>
        public IReadOnlyList<Dialog> History
        {
            get
            {
                lock (_sync)
                {
                    return _shown.ToList();
                }
            }
        }

        /// <summary>The newest open dialog that takes an answer (not a loading one), or null.</summary>
        public Dialog Current => Open.LastOrDefault(d => d.Kind != DialogKind.Loading);

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            var dialog = Show(DialogKind.Alert, title, message, new[] { okText ?? AlertConfig.DefaultOkText }, null,
                (index, value) => { }, null);
            return new Disposer(() => Close(dialog));
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            return AlertAsync(new AlertConfig { Message = message, Title = title, OkText = okText ?? AlertConfig.DefaultOkText }, cancelToken);
        }

        public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            var tcs = NewSource<bool>();
            var dialog = Show(DialogKind.Alert, config.Title, config.Message, new[] { config.OkText ?? AlertConfig.DefaultOkText }, null,
                (index, value) => tcs.TrySetResult(true),
                () => tcs.TrySetResult(true));
            return Watch(dialog, tcs, cancelToken);
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            var dialog = ShowConfirm(config, result => config.OnAction?.Invoke(result));
            return new Disposer(() => Close(dialog));
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(new ConfirmConfig
            {
                Message = message,
                Title = title,
                OkText = okText ?? ConfirmConfig.DefaultOkText,
                CancelText = cancelText ?? ConfirmConfig.DefaultCancelText
            }, cancelToken);
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var tcs = NewSource<bool>();
            var dialog = ShowConfirm(config, result =>
            {
                config.OnAction?.Invoke(result);
                tcs.TrySetResult(result);
            });
            return Watch(dialog, tcs, cancelToken);
        }

        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            var tcs = NewSource<DatePromptResult>();
            // The picker proposes today, or MinimumDate when that is later. Acr.UserDialogs starts
            // its picker from the config's SelectedDate, which this stub's config does not have.
            var proposed = config.MinimumDate.HasValue && config.MinimumDate.Value.Date > DateTime.Today ? config.MinimumDate.Value.Date : DateTime.Today;
            var buttons = config.IsCancellable ? new[] { config.OkText, config.CancelText } : new[] { config.OkText };
            Dialog dialog = null;
            dialog = Show(DialogKind.DatePrompt, config.Title, null, buttons, proposed.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                (index, value) =>
                {
                    DateTime date;
                    if (index == 0)
                    {
                        date = proposed;
                    }
                    else if (index == 1)
                    {
                        tcs.TrySetResult(new DatePromptResult(false, proposed));
                        return;
                    }
                    else if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                        && !DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                    {
                        throw dialog.NotAnAnswer(value);
                    }
                    if (config.MinimumDate.HasValue && date.Date < config.MinimumDate.Value.Date)
                    {
                        throw new ArgumentException($"{date:yyyy-MM-dd} is before the first date allowed, {config.MinimumDate.Value:yyyy-MM-dd}");
                    }
                    tcs.TrySetResult(new DatePromptResult(true, date.Date));
                },
                () => tcs.TrySetResult(new DatePromptResult(false, proposed)));
            return Watch(dialog, tcs, cancelToken);
        }

        public Task<TimePromptResult> TimePromptAsync(string title = null, TimeSpan? selectedTime = null, CancellationToken? cancelToken = null)
        {
            var tcs = NewSource<TimePromptResult>();
            var now = DateTime.Now.TimeOfDay;
            var proposed = selectedTime ?? new TimeSpan(now.Hours, now.Minutes, 0);
            Dialog dialog = null;
            dialog = Show(DialogKind.TimePrompt, title, null, new[] { "Ok", "Cancel" }, proposed.ToString(@"hh\:mm", CultureInfo.InvariantCulture),
                (index, value) =>
                {
                    TimeSpan time;
                    if (index == 0)
                    {
                        time = proposed;
                    }
                    else if (index == 1)
                    {
                        tcs.TrySetResult(new TimePromptResult(false, proposed));
                        return;
                    }
                    else if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var clock))
                    {
                        time = clock.TimeOfDay;
                    }
                    else
                    {
                        throw dialog.NotAnAnswer(value);
                    }
                    tcs.TrySetResult(new TimePromptResult(true, time));
                },
                () => tcs.TrySetResult(new TimePromptResult(false, proposed)));
            return Watch(dialog, tcs, cancelToken);
        }

        /// <summary>
        /// maskType is ignored here and in Loading, whereas in Acr.UserDialogs it chooses the
        /// overlay drawn behind the loading indicator.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            ProgressDialog loading;
            lock (_sync)
            {
                loading = _loading ?? (_loading = new ProgressDialog(this, title, null, null));
            }
            loading.Title = title;
            loading.Show();
        }

        public void HideLoading()
        {
            ProgressDialog loading;
            lock (_sync)
            {
                loading = _loading;
                _loading = null;
            }
            loading?.Hide();
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var loading = new ProgressDialog(this, title, onCancel, cancelText);
            if (show)
            {
                loading.Show();
            }
            return loading;
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            return Toast(new ToastConfig(title) { Duration = dismissTimer ?? ToastConfig.DefaultDuration });
        }

        /// <summary>Toasts don't wait: they are recorded in <see cref="History"/> and announced by <see cref="Shown"/>.</summary>
        public IDisposable Toast(ToastConfig config)
        {
            // A toast is recorded but never opened, so its Duration is ignored and disposing the
            // result does nothing. In Acr.UserDialogs a toast stays on screen for its Duration,
            // and disposing it hides it early.
            var dialog = new Dialog(this, DialogKind.Toast, null, config.Message, new string[0], null, (index, value) => { }, null);
            lock (_sync)
            {
                _shown.Add(dialog);
            }
            Shown?.Invoke(this, dialog);
            return new Disposer(() => { });
        }

        /// <summary>
        /// Acr.UserDialogs puts up a native dialog for the user to tap. This stub only records the
        /// dialog in _open and _shown and raises Shown. The async calls then wait until the screen
        /// calls Dialog.Answer or Dialog.Cancel, or until their token fires.
        /// </summary>
        internal Dialog Show(DialogKind kind, string title, string message, string[] buttons, string input, Action<int, string> respond, Action cancel)
        {
            var dialog = new Dialog(this, kind, title, message, buttons.Where(b => b != null).ToArray(), input, respond, cancel)
            {
                IsOpen = true
            };
            lock (_sync)
            {
                _open.Add(dialog);
                _shown.Add(dialog);
            }
            Shown?.Invoke(this, dialog);
            return dialog;
        }

        internal void Close(Dialog dialog)
        {
            lock (_sync)
            {
                if (!dialog.IsOpen)
                {
                    return;
                }
                dialog.IsOpen = false;
                _open.Remove(dialog);
            }
            Closed?.Invoke(this, dialog);
        }

        private Dialog ShowConfirm(ConfirmConfig config, Action<bool> answered)
        {
            return Show(DialogKind.Confirm, config.Title, config.Message,
                new[] { config.OkText ?? ConfirmConfig.DefaultOkText, config.CancelText ?? ConfirmConfig.DefaultCancelText }, null,
                (index, value) => answered(index == 0),
                () => answered(false));
        }

        private static TaskCompletionSource<T> NewSource<T>()
        {
            return new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private Task<T> Watch<T>(Dialog dialog, TaskCompletionSource<T> tcs, CancellationToken? cancelToken)
        {
            if (cancelToken.HasValue && cancelToken.Value.CanBeCanceled)
            {
                var registration = cancelToken.Value.Register(() =>
                {
                    tcs.TrySetCanceled();
                    Close(dialog);
                });
                tcs.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
            }
            return tcs.Task;
        }

        private sealed class ProgressDialog : IProgressDialog
        {
            private readonly UserDialogsImpl _owner;
            private readonly Action _onCancel;
            private readonly string _cancelText;
            private Dialog _dialog;
            private string _title;

            public ProgressDialog(UserDialogsImpl owner, string title, Action onCancel, string cancelText)
            {
                _owner = owner;
                _title = title;
                _onCancel = onCancel;
                _cancelText = cancelText;
            }

            public string Title
            {
                get => _title;
                set
                {
                    _title = value;
                    if (_dialog != null)
                    {
                        _dialog.Title = value;
                    }
                }
            }

            public bool IsShowing => _dialog?.IsOpen == true;

            public void Show()
            {
                if (IsShowing)
                {
                    return;
                }
                _dialog = _owner.Show(DialogKind.Loading, _title, null, _onCancel == null ? new string[0] : new[] { _cancelText ?? "Cancel" }, null,
                    (index, value) => _onCancel?.Invoke(),
                    _onCancel);
            }

            public void Hide()
            {
                var dialog = _dialog;
                if (dialog != null)
                {
                    _owner.Close(dialog);
                }
            }

            public void Dispose()
            {
                Hide();
            }
        }

        private sealed class Disposer : IDisposable
        {
            private Action _dispose;

            public Disposer(Action dispose)
            {
                _dispose = dispose;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _dispose, null)?.Invoke();
            }
        }
    }
}
