/*
 * Builds a check box from two labels in a horizontal stack: one shows a box glyph and the other
 * shows the caption. A tap on the layout flips Checked. The change callback then swaps the glyph,
 * and a change of Text is copied into the caption label.
 */
using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Box and caption in a row; a tap anywhere on it toggles Checked, which binds two-way.
    /// </summary>
    public class CheckBox : StackLayout
    {
        /// <summary>
        /// The binding is two-way, so a toggle from a tap flows back to the bound source as well as
        /// updating the glyph.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked),
            typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay, propertyChanged: CheckedChanged);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text),
            typeof(string), typeof(CheckBox), null, propertyChanged: TextChanged);

        /// <summary>
        /// The glyph starts unchecked to match Checked's default of false, because CheckedChanged
        /// runs only when the value changes.
        /// </summary>
        private readonly Label _box = new Label { Text = "\u2610", VerticalOptions = LayoutOptions.Center };
        private readonly Label _text = new Label { VerticalOptions = LayoutOptions.Center };

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public CheckBox()
        {
            Orientation = StackOrientation.Horizontal;
            Children.Add(_box);
            Children.Add(_text);
            var tap = new TapGestureRecognizer();
            // Toggling goes through the Checked setter, so CheckedChanged updates the glyph and
            // the two-way binding sees the new value.
            tap.Tapped += (sender, e) => Checked = !Checked;
            GestureRecognizers.Add(tap);
        }

        private static void CheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CheckBox)bindable)._box.Text = (bool)newValue ? "\u2611" : "\u2610";
        }

        private static void TextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CheckBox)bindable)._text.Text = (string)newValue;
        }
    }
}
