using System;
using Teltenix.Moss.Models;
using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Live heat map of a Static measure. The socket overwrites the frame at the source's
    /// position, so the view redraws every RefreshFrequencyInMs to show it.
    /// </summary>
    public class BoardPreviewRealTime : BoardPreviewBase
    {
        private bool _timerRunning;

        public BoardPreviewRealTime()
        {
            MeasureType = MeasureType.Static;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName)
                StartRefresh();
        }

        /// <summary>
        /// One timer per view: Refresh returns false once the source sits at a positive
        /// position, which stops it.
        /// </summary>
        protected void StartRefresh()
        {
            if (_timerRunning || Source == null)
                return;
            _timerRunning = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(RefreshFrequencyInMs), () => _timerRunning = Refresh());
        }
    }
}
