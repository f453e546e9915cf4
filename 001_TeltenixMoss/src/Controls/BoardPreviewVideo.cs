using System;
using Teltenix.Moss.Models;
using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Heat map of a Dynamic measure. It draws the source's current frame, so the bound Position
    /// is passed on to the source; at position 0 or below (live view, before replay) it redraws
    /// every RefreshFrequencyInMs.
    /// </summary>
    public class BoardPreviewVideo : BoardPreviewRealTime
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position),
            typeof(int), typeof(BoardPreviewVideo), 0, propertyChanged: PositionChanged);

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public BoardPreviewVideo()
        {
            MeasureType = MeasureType.Dynamic;
        }

        private static void PositionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var preview = (BoardPreviewVideo)bindable;
            if (preview.Source == null)
                return;
            preview.Source.CurrentPosition = (int)newValue;
            if (preview.Refresh())
                preview.StartRefresh();
        }
    }
}
