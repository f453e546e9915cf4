/*
 * Builds its children from ItemsSource and ItemTemplate, and any change to either one calls
 * Populate. Populate discards all current children and creates one view per item. When the source
 * raises collection-change events, the repeater subscribes to them and also rebuilds on each
 * change. When ItemsSource is replaced, the handler is moved from the old collection to the new
 * one.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Stack of one view per item of ItemsSource, built from ItemTemplate (a DataTemplate or a
    /// DataTemplateSelector whose content is a ViewCell or a View) with the item as its
    /// BindingContext. The whole stack is rebuilt when ItemsSource or ItemTemplate changes, and
    /// on every change of an observable collection.
    /// </summary>
    public class Repeater : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(Repeater), null, propertyChanged: ItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(Repeater), null, propertyChanged: ItemTemplateChanged);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        private static void ItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var repeater = (Repeater)bindable;
            // Unsubscribing from the replaced collection stops its later changes from rebuilding
            // this repeater.
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= repeater.ItemsSource_CollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += repeater.ItemsSource_CollectionChanged;
            repeater.Populate();
        }

        private static void ItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Repeater)bindable).Populate();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, such as add, remove or reset, rebuilds the whole stack, so
            // views for unchanged items are created again.
            Populate();
        }

        private void Populate()
        {
            // Children are cleared before the null check, so a null source or template leaves the
            // stack empty.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                // A selector picks a template for each item; a plain DataTemplate is used for
                // every item.
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                // Content that is neither a ViewCell nor a View fails this cast with an
                // InvalidCastException.
                var view = content is ViewCell cell ? cell.View : (View)content;
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
