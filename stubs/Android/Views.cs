// Stand-in for Android.Views, Android.Widget and Android.Graphics: views that draw nothing; the
// changes the app makes to views that have an id (text, visibility, images) are recorded.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class GestureDetector : Java.Lang.Object { }

    public class View : Java.Lang.Object
    {
        ViewStates _visibility = ViewStates.Visible;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public string IdName { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public event EventHandler Click;

        internal string Name => IdName ?? GetType().Name;

        internal void SetVisibility(ViewStates value) => _visibility = value;

        public ViewStates Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility != value && IdName != null)
                    Device.Current.Record("view", IdName + " " + value);
                _visibility = value;
            }
        }

        /// <summary>The user taps the view.</summary>
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        public void SetBackgroundResource(int resId) => Device.Current.Record("image", Name + " " + Device.Current.ResourceName("Drawable", resId));
        public void StartAnimation(Animations.Animation animation) => Device.Current.Record("animation", Name + " " + animation.Name);
        public void BringToFront() { }

        internal virtual IEnumerable<View> Descendants() { yield return this; }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object { }

        /// <summary>
        /// Accepts a child that already has a parent, where Android throws IllegalStateException.
        /// </summary>
        public void AddView(View child) => _children.Add(child);
        public void RemoveView(View child) => _children.Remove(child);
        public void RemoveAllViews() => _children.Clear();

        internal override IEnumerable<View> Descendants()
        {
            yield return this;
            foreach (var child in _children.ToArray())
                foreach (var v in child.Descendants())
                    yield return v;
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        internal string Name;
    }

    public static class AnimationUtils
    {
        /// <summary>
        /// An unknown id gives an animation with a null name here, while Android throws
        /// Resources.NotFoundException.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new Animation { Name = Device.Current.ResourceName("Animation", id) };
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        string _text;
        /// <summary>
        /// Context and duration are ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };
        public void Show() => Device.Current.Record("toast", _text);
    }

    public class TextView : View
    {
        string _text;
        public TextView(Context context) : base(context) { }

        public string Text
        {
            get { return _text; }
            set
            {
                if (IdName != null && _text != value)
                    Device.Current.Record("text", IdName + ": " + value);
                _text = value;
            }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public void SetImageBitmap(Graphics.Bitmap bitmap) => Device.Current.Record("image", Name + " " + bitmap?.Source);
        public void SetImageResource(int resId) => Device.Current.Record("image", Name + " " + Device.Current.ResourceName("Drawable", resId));
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public int Max { get; set; }
        public int Progress { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;
        public Color(int argb) { _argb = argb; }
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static implicit operator int(Color c) => c._argb;
    }

    public class Bitmap : Java.Lang.Object
    {
        internal string Source;
    }

    public static class BitmapFactory
    {
        /// <summary>Null when no file is there, as when Android cannot decode one.</summary>
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? new Bitmap { Source = pathName } : null;

        /// <summary>
        /// Ignores res; an unknown id still gives a bitmap (with a null source) here, where Android
        /// returns null.
        /// </summary>
        public static Bitmap DecodeResource(Content.Res.Resources res, int id) => new Bitmap { Source = Device.Current.ResourceName("Drawable", id) };
    }
}
