/*
 * Stacks one view per ItemsSource item, made from ItemTemplate, in a StackLayout. Setting the
 * source or the template rebuilds every child through Populate. If the source raises
 * collection-changed events, single contiguous adds and removes patch Children in place, and
 * anything else rebuilds. Because Children mirror ItemsSource index for index, the patches can use
 * the event's indices directly. Tapping a view runs ItemSelectedCommand with that view's item.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class SimpleList : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SimpleList), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SimpleList), null, propertyChanged: (b, o, n) => ((SimpleList)b).Populate());
        public static readonly BindableProperty ItemSelectedCommandProperty = BindableProperty.Create(nameof(ItemSelectedCommand), typeof(ICommand), typeof(SimpleList));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public ICommand ItemSelectedCommand
        {
            get => (ICommand)GetValue(ItemSelectedCommandProperty);
            set => SetValue(ItemSelectedCommandProperty, value);
        }

        /// <summary>
        /// Moves the collection-changed subscription from the old source to the new one, so only
        /// the current source edits Children. If the old source were not unsubscribed, its later
        /// changes would still insert and remove views here.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SimpleList)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= list.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += list.OnCollectionChanged;
            list.Populate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Without a template there are no children to patch, because Populate has already
            // cleared them.
            if (ItemTemplate == null)
                return;

            // New views go in at NewStartingIndex. For example, two items added at index 3 become
            // children 3 and 4. An index of -1 (unknown) or one past the end falls through to a
            // full rebuild.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= Children.Count)
            {
                for (var i = 0; i < e.NewItems.Count; i++)
                    Children.Insert(e.NewStartingIndex + i, CreateItem(e.NewItems[i]));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= Children.Count)
            {
                // Removing at the same index repeatedly deletes a contiguous run, because after
                // each RemoveAt the next old view shifts down into OldStartingIndex.
                for (var i = 0; i < e.OldItems.Count; i++)
                    Children.RemoveAt(e.OldStartingIndex);
            }
            else
            {
                // Replace, Move, Reset and any out-of-range indices rebuild from ItemsSource.
                Populate();
            }
        }

        private void Populate()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
                Children.Add(CreateItem(item));
        }

        /// <summary>
        /// The template may produce a ViewCell, as ListView templates do, or a bare View. For a
        /// ViewCell, its View is used. The tap handler captures this item, so each view reports its
        /// own item.
        /// </summary>
        private View CreateItem(object item)
        {
            var content = ItemTemplate.CreateContent();
            var view = content is ViewCell cell ? cell.View : (View)content;
            view.BindingContext = item;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // If there is no command, or CanExecute returns false, the tap is ignored.
                if (ItemSelectedCommand?.CanExecute(item) ?? false)
                    ItemSelectedCommand.Execute(item);
            };
            view.GestureRecognizers.Add(tap);
            return view;
        }
    }
}
