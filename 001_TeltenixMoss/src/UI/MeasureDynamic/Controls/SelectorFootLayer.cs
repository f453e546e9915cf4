/*
 * Xamarin.Forms grid that stacks a OneFoot and a TwoFoot view in one cell and uses the bindable
 * ShowTwoFoot flag to choose which is visible. The flag defaults to true, and each change is
 * applied later on the main thread.
 */
using Xamarin.Forms;

namespace Teltenix.Moss.UI.MeasureDynamic.Controls
{
    public class SelectorFootLayer : Grid
    {
        public static readonly BindableProperty ShowTwoFootProperty =
                                    BindableProperty.Create(nameof(ShowTwoFoot),
                                                            typeof(bool),
                                                            typeof(SelectorFootLayer),
                                                            true,
                                                            BindingMode.OneWay,
                                                            null,
                                                            ShowTwoFootChanged);
        public bool ShowTwoFoot
        {
            get { return (bool)GetValue(ShowTwoFootProperty); }
            set { SetValue(ShowTwoFootProperty, value); }
        }

        private static void ShowTwoFootChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Queued on the UI thread, so the visibility swap happens after the setter returns,
            // not at once.
            Device.BeginInvokeOnMainThread(() =>
            {
                var layer = (SelectorFootLayer)bindable;

                if ((bool)newValue)
                {
                    layer.OneFoot.IsVisible = false;
                    layer.TwoFoot.IsVisible = true;

                    return;
                }

                // The constructor left OneFoot transparent, so without this reset it would be
                // visible but unseen.
                layer.OneFoot.Opacity = 1;
                layer.OneFoot.IsVisible = true;
                layer.TwoFoot.IsVisible = false;
            });
        }

        public OneFoot OneFoot = new OneFoot();
        public TwoFoot TwoFoot = new TwoFoot();

        public SelectorFootLayer()
        {
            // The changed callback does not run for the default true, so transparency hides
            // OneFoot at first.
            OneFoot.Opacity = 0;

            // With no row or column set, both share cell 0,0, and TwoFoot, added last, draws on
            // top.
            Children.Add(OneFoot);
            Children.Add(TwoFoot);
        }
    }
}
