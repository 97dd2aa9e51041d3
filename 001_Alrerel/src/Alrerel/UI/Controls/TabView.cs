/*
 * Shows a horizontal strip of tab labels, one per ItemsSource item, each using the item's ToString
 * text. SelectedIndex is the only selection state. SetSelectedIndex colours and bolds the label at
 * that index and resets every other label. Tapping a label selects it and raises PositionSelected
 * with its index. Any collection change rebuilds the whole strip and clamps the previous selection
 * into the new range. RemoveTab lets a caller drop one label and move the selection without a
 * rebuild.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class TabView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TabView), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty TabBackgroundColorProperty = BindableProperty.Create(nameof(TabBackgroundColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: (b, o, n) => ((TabView)b)._strip.BackgroundColor = (Color)n);
        /// <summary>
        /// Changing SelectedColor re-applies the current selection so the selected label repaints.
        /// LabelColor is a plain property, so a change to it shows only at the next
        /// SetSelectedIndex.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: (b, o, n) => ((TabView)b).SetSelectedIndex(((TabView)b).SelectedIndex));

        private readonly StackLayout _strip = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public TabView()
        {
            Content = _strip;
        }

        public event EventHandler<TabPositionSelectedEventArgs> PositionSelected;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color TabBackgroundColor
        {
            get => (Color)GetValue(TabBackgroundColorProperty);
            set => SetValue(TabBackgroundColorProperty, value);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public Color LabelColor { get; set; } = Color.Default;

        /// <summary>
        /// -1 means no tab is selected, and the view starts there.
        /// </summary>
        public int SelectedIndex { get; private set; } = -1;

        /// <summary>
        /// An out-of-range index such as -1 leaves every label unselected while SelectedIndex still
        /// stores it. Every child is cast to Label, so the strip must hold only labels.
        /// </summary>
        public void SetSelectedIndex(int index)
        {
            SelectedIndex = index;
            for (var i = 0; i < _strip.Children.Count; i++)
            {
                var label = (Label)_strip.Children[i];
                label.TextColor = i == index ? SelectedColor : LabelColor;
                label.FontAttributes = i == index ? FontAttributes.Bold : FontAttributes.None;
            }
        }

        /// <summary>
        /// A label is removed only while the strip still has size children and the index is valid;
        /// after a rebuild the counts differ and nothing is removed. The tab now at index is then
        /// selected, or the last tab. For example, removing tab 2 of 3 selects Min(2, 1) = 1, and
        /// an emptied strip gives -1.
        /// </summary>
        public void RemoveTab(int index, int size)
        {
            if (_strip.Children.Count == size && index >= 0 && index < size)
                _strip.Children.RemoveAt(index);
            SetSelectedIndex(Math.Min(index, _strip.Children.Count - 1));
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tabView = (TabView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= tabView.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += tabView.OnCollectionChanged;
            tabView.Populate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Populate();
        }

        private void Populate()
        {
            _strip.Children.Clear();
            // A null source yields an empty strip.
            foreach (var item in ItemsSource ?? Array.Empty<object>())
            {
                var label = new Label
                {
                    Text = item?.ToString(),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) =>
                {
                    // The index is looked up at tap time rather than captured, so it stays right
                    // after RemoveTab shifts labels.
                    var index = _strip.Children.IndexOf(label);
                    SetSelectedIndex(index);
                    PositionSelected?.Invoke(this, new TabPositionSelectedEventArgs { NewValue = index });
                };
                label.GestureRecognizers.Add(tap);
                _strip.Children.Add(label);
            }
            // Keeps the previous selection where possible. A fresh strip with SelectedIndex -1
            // selects tab 0, a SelectedIndex of 4 with 3 tabs becomes 2, and an empty strip gives
            // -1.
            SetSelectedIndex(_strip.Children.Count == 0 ? -1 : Math.Max(0, Math.Min(SelectedIndex, _strip.Children.Count - 1)));
        }
    }
}
