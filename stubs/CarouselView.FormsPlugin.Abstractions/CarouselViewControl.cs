// Stand-in for the CarouselView.FormsPlugin package (not served here): the members the app calls.
// CarouselViewControl shows the item at Position through ItemTemplate (a DataTemplate or a
// DataTemplateSelector) as its single child, with the item as that child's BindingContext.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: OnItemsChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(CarouselViewControl), null, propertyChanged: OnTemplateChanged);

        /// <summary>
        /// Index of the shown item, kept within [0, count - 1] whenever there are items (set out of range,
        /// or left out of range by a new ItemsSource, it is clamped; the clamp reaches a two-way binding).
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position),
            typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            propertyChanged: OnPositionChanged, coerceValue: CoercePosition);

        /// <summary>Stored only: this stand-in draws no page indicators.</summary>
        public static readonly BindableProperty ShowIndicatorsProperty = BindableProperty.Create(nameof(ShowIndicators),
            typeof(bool), typeof(CarouselViewControl), false);

        /// <summary>Stored only: this stand-in draws no page indicators.</summary>
        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty = BindableProperty.Create(
            nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Default);

        object shownItem;
        DataTemplate shownTemplate;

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

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public bool ShowIndicators
        {
            get { return (bool)GetValue(ShowIndicatorsProperty); }
            set { SetValue(ShowIndicatorsProperty, value); }
        }

        public Color CurrentPageIndicatorTintColor
        {
            get { return (Color)GetValue(CurrentPageIndicatorTintColorProperty); }
            set { SetValue(CurrentPageIndicatorTintColorProperty, value); }
        }

        IList Items()
        {
            var source = ItemsSource;
            return source as IList ?? source?.Cast<object>().ToList() ?? (IList)new List<object>();
        }

        static object CoercePosition(BindableObject bindable, object value)
        {
            var count = ((CarouselViewControl)bindable).Items().Count;
            if (count == 0)
                return value;
            var position = (int)value;
            return position < 0 ? 0 : position >= count ? count - 1 : position;
        }

        static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            var position = carousel.Position;
            var clamped = (int)CoercePosition(carousel, position);
            if (clamped != position)
                carousel.Position = clamped; // shows the item through OnPositionChanged
            else
                carousel.ShowCurrentItem();
        }

        static void OnTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CarouselViewControl)bindable).ShowCurrentItem();
        }

        static void OnPositionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CarouselViewControl)bindable).ShowCurrentItem();
        }

        /// <summary>
        /// Builds the template's content for the item at Position (kept when the same item is shown with
        /// the same template already); no child without items, template or valid Position.
        /// </summary>
        void ShowCurrentItem()
        {
            var items = Items();
            var position = Position;
            var template = ItemTemplate;
            if (template == null || position < 0 || position >= items.Count)
            {
                shownItem = null;
                shownTemplate = null;
                Content = null;
                return;
            }
            var item = items[position];
            if (Content != null && ReferenceEquals(item, shownItem) && template == shownTemplate)
                return;
            var itemTemplate = template is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : template;
            var content = itemTemplate?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
                view.BindingContext = item;
            shownItem = item;
            shownTemplate = template;
            Content = view;
        }
    }
}
