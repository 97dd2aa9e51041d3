// Stand-in of Mono.Android (Android.Views, Android.Views.InputMethods): only the members the Alrerel renderers call.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        /// <summary>
        /// The down time, event time and meta state are dropped here, so an event keeps only its
        /// action and position, unlike Android's MotionEvent, which keeps all three for its
        /// getters.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(action, x, y);
        }

        public float GetX() => _x;

        public float GetY() => _y;
    }

    // A view keeps what is set on it; touches, clicks and focus raise its events as on a phone.
    public class View : Java.Lang.Object
    {
        private View _focusOwner;
        private IOnClickListener _clickListener;

        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler Click;

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public Context Context { get; }

        // Stand-in: the token of the window this root view was put on the screen with (Activity.SetContentView).
        internal IBinder Token { get; set; }

        public IBinder WindowToken => IsAttachedToWindow ? RootView.Token : null;

        public Resources Resources => Context.Resources;

        public int Id { get; set; }

        public ViewGroup Parent { get; internal set; }

        public View RootView => Parent == null ? this : Parent.RootView;

        public Drawable Background { get; set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public bool FocusableInTouchMode { get; set; }

        public bool IsFocused { get; private set; }

        public bool IsAttachedToWindow { get; private set; }

        public bool VerticalScrollBarEnabled { get; set; } = true;

        // Stand-in: what the view painted the last time it was drawn (views that draw call SetWillNotDraw(false)).
        public Canvas Drawing { get; private set; }

        private bool WillNotDraw { get; set; } = true;

        public void SetBackground(Drawable background) => Background = background;

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Context.GetDrawable(resid);

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;

        public void SetOnClickListener(IOnClickListener listener) => _clickListener = listener;

        public void GetDrawingRect(Rect outRect) => outRect.Set(0, 0, Width, Height);

        public View FindViewById(int id) => id == 0 ? null : FindViewTraversal(id);

        public void Layout(int left, int top, int right, int bottom)
        {
            var changed = left != Left || top != Top || right != Right || bottom != Bottom;
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            OnLayout(changed, left, top, right, bottom);
            Invalidate();
        }

        /// <summary>
        /// Drawing happens at once and in the same call here, while Android's invalidate only marks
        /// the view dirty and draws it on a later frame.
        /// </summary>
        public void Invalidate()
        {
            if (IsAttachedToWindow && !WillNotDraw)
            {
                var canvas = new Canvas();
                Draw(canvas);
                Drawing = canvas;
            }
        }

        public virtual void Draw(Canvas canvas)
        {
        }

        // A touch goes to the Touch handlers when there are any (they may call OnTouchEvent themselves), else to OnTouchEvent.
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler != null)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            // ViewGroup does not override this, so a touch on a group reaches no child and ends in
            // the group's own OnTouchEvent, whereas Android's ViewGroup hands it to the child
            // under the touch point.
            return OnTouchEvent(e);
        }

        /// <summary>
        /// Every view takes the touch and clicks on Up wherever the finger is lifted, unlike
        /// Android, where a view that is not clickable returns false and a click needs the release
        /// inside the view.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                if (FocusableInTouchMode)
                {
                    RequestFocus();
                }
                PerformClick();
            }
            return true;
        }

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            _clickListener?.OnClick(this);
            return Click != null || _clickListener != null;
        }

        // One view of a window has the focus: taking it clears the previous owner's.
        public bool RequestFocus()
        {
            // There is no focusable check here, so any attached view takes the focus, whereas
            // Android refuses a view that is not focusable.
            if (!IsAttachedToWindow)
            {
                return false;
            }
            if (IsFocused)
            {
                return true;
            }
            var root = RootView;
            root._focusOwner?.ClearFocus();
            root._focusOwner = this;
            IsFocused = true;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (!IsFocused)
            {
                return;
            }
            var root = RootView;
            if (root._focusOwner == this)
            {
                root._focusOwner = null;
            }
            IsFocused = false;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

        internal virtual void DispatchAttachedToWindow()
        {
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            ClearFocus();
            OnDetachedFromWindow();
            IsAttachedToWindow = false;
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    // Children are attached to the window with their parent and laid out to fill it.
    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            _children.Insert(index < 0 || index > _children.Count ? _children.Count : index, child);
            child.Parent = this;
            if (IsAttachedToWindow)
            {
                child.DispatchAttachedToWindow();
            }
            if (Width > 0 || Height > 0)
            {
                child.Layout(0, 0, Width, Height);
            }
        }

        public void RemoveView(View child)
        {
            if (!_children.Remove(child))
            {
                return;
            }
            if (child.IsAttachedToWindow)
            {
                child.DispatchDetachedFromWindow();
            }
            child.Parent = null;
        }

        internal override View FindViewTraversal(int id)
        {
            if (id == Id)
            {
                return this;
            }
            foreach (var child in _children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in _children.ToArray())
            {
                child.DispatchAttachedToWindow();
            }
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in _children.ToArray())
            {
                child.DispatchDetachedFromWindow();
            }
            base.DispatchDetachedFromWindow();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var child in _children.ToArray())
            {
                child.Layout(0, 0, r - l, b - t);
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    // The phone's soft keyboard: an editable view touched shows it for its window, and it stays up, wherever the focus
    // goes, until the input method is told to hide it for that window.
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static InputMethodManager Keyboard { get; } = new InputMethodManager();

        private IBinder _window;

        // Stand-in: whether the keyboard is up.
        public static bool IsShown => Keyboard._window != null;

        internal void Show(IBinder window) => _window = window ?? _window;

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            if (windowToken == null || windowToken != _window)
            {
                return false;
            }
            _window = null;
            return true;
        }
    }
}
