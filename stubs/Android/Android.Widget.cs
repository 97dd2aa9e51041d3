// Stand-in of Mono.Android (Android.Widget): only the members the Alrerel renderers call.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    /// <summary>
    /// No layout is overridden, so each child covers the whole area at 0,0 as in any ViewGroup
    /// here, while Android's LinearLayout places its children one after another by orientation.
    /// </summary>
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageResource(int resId) => Drawable = Context.GetDrawable(resId);

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    // Text that goes through the input filters whenever it is set, typed or appended.
    public class TextView : View
    {
        private readonly Drawable[] _compoundDrawables = new Drawable[4];
        private IInputFilter[] _filters = new IInputFilter[0];
        private string _text = "";

        public TextView(Context context)
            : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public enum BufferType
        {
            Normal,
            Spannable,
            Editable
        }

        public string Text
        {
            get => _text;
            set => Replace(0, _text.Length, value);
        }

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;

        public float TextSize { get; set; } = 14;

        /// <summary>
        /// The buffer type is ignored here, while Android uses it to decide whether the text is
        /// plain, spannable or editable.
        /// </summary>
        public void SetText(string text, BufferType type) => Text = text;

        public void Append(string text) => Replace(_text.Length, _text.Length, text);

        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];

        public IInputFilter[] GetFilters() => (IInputFilter[])_filters.Clone();

        public Drawable[] GetCompoundDrawables() => (Drawable[])_compoundDrawables.Clone();

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            // The drawables are only stored here, while Android also sets each one's bounds to its
            // intrinsic size.
            _compoundDrawables[0] = left;
            _compoundDrawables[1] = top;
            _compoundDrawables[2] = right;
            _compoundDrawables[3] = bottom;
        }

        private void Replace(int start, int end, string text)
        {
            text = text ?? "";
            foreach (var filter in _filters)
            {
                text = filter.Filter(text, 0, text.Length, _text, start, end) ?? text;
            }
            var newText = _text.Substring(0, start) + text + _text.Substring(end);
            // Setting text equal to the current text raises no TextChanged here, whereas Android's
            // TextView reports every setText, even one that changes nothing.
            if (newText == _text)
            {
                return;
            }
            _text = newText;
            TextChanged?.Invoke(this, new TextChangedEventArgs(newText, start, end - start, text.Length));
        }
    }

    // Its default background is the theme's underline, a shape drawable.
    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
            FocusableInTouchMode = true;
            Background = new GradientDrawable();
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var handled = base.OnTouchEvent(e);
            if (e.Action == MotionEventActions.Up && IsFocused)
            {
                InputMethodManager.Keyboard.Show(WindowToken);
            }
            return handled;
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context)
            : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                {
                    return;
                }
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            // This always reports the click as handled, while Android's CompoundButton returns
            // what the base PerformClick returned.
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context)
            : base(context)
        {
        }

        public Drawable ThumbDrawable { get; set; } = new GradientDrawable();
    }

    // The rows are its child views; PerformItemClick is what a tap on a row does.
    public class ListView : ViewGroup
    {
        public ListView(Context context)
            : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public Drawable Selector { get; private set; }

        public void SetSelector(int resID) => Selector = Context.GetDrawable(resID);

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(view, position, id));
            return ItemClick != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(View view, int position, long id)
            {
                View = view;
                Position = position;
                Id = id;
            }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public class ProgressBar : View
    {
        private int _progress;

        public ProgressBar(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Lowering Max leaves a larger Progress as it is here, while Android's ProgressBar cuts
        /// the progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;

        public int Progress
        {
            get => _progress;
            set => SetProgress(value, false);
        }

        internal void SetProgress(int progress, bool fromUser)
        {
            progress = Math.Max(0, Math.Min(Max, progress));
            if (progress == _progress)
            {
                return;
            }
            _progress = progress;
            OnProgressChanged(fromUser);
        }

        internal virtual void OnProgressChanged(bool fromUser)
        {
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context)
            : base(context)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler StartTrackingTouch;

        public event EventHandler StopTrackingTouch;

        // Stand-in: what the user's finger does, from touching the thumb to letting it go at progress.
        public void Drag(int progress)
        {
            StartTrackingTouch?.Invoke(this, EventArgs.Empty);
            SetProgress(progress, true);
            StopTrackingTouch?.Invoke(this, EventArgs.Empty);
        }

        internal override void OnProgressChanged(bool fromUser)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }

            public int Progress { get; }

            public bool FromUser { get; }
        }
    }

    // Built as Android's layout: search_bar > [badge, search button, edit frame > [mag icon, search_plate > [src text, close button], submit area]].
    public class SearchView : LinearLayout
    {
        private readonly EditText _queryText;

        public SearchView(Context context)
            : base(context)
        {
            var searchBar = new LinearLayout(context);
            var editFrame = new LinearLayout(context);
            var plate = new LinearLayout(context) { Id = Resources.GetIdentifier("android:id/search_plate", null, null) };
            _queryText = new EditText(context) { Id = Resources.GetIdentifier("android:id/search_src_text", null, null) };
            var close = new ImageView(context) { Id = Resources.GetIdentifier("android:id/search_close_btn", null, null) };
            plate.AddView(_queryText);
            plate.AddView(close);
            editFrame.AddView(new ImageView(context));
            editFrame.AddView(plate);
            editFrame.AddView(new LinearLayout(context));
            searchBar.AddView(new TextView(context));
            searchBar.AddView(new ImageView(context));
            searchBar.AddView(editFrame);
            AddView(searchBar);
            _queryText.TextChanged += (s, e) => QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(Query));
            close.Click += (s, e) => SetQuery("", false);
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public string Query => _queryText.Text;

        public string QueryHint
        {
            get => _queryText.Hint;
            set => _queryText.Hint = value;
        }

        public void SetQuery(string query, bool submit)
        {
            _queryText.Text = query;
            if (submit)
            {
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(Query));
            }
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(string newText)
            {
                NewText = newText;
            }

            public string NewText { get; }

            public bool Handled { get; set; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(string query)
            {
                Query = query;
            }

            public string Query { get; }

            public bool Handled { get; set; }
        }
    }
}
