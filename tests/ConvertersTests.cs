/*
 * Checks several of the app's value converters by calling Convert directly, outside any binding,
 * with the invariant culture. The converters cover dates, measure types to colours and translated
 * names, numbers to row heights, and booleans to camera states. Each test builds one converter and
 * checks its output for the expected inputs and for values of another type or out of range.
 */
using System;
using System.Globalization;
using Teltenix.Moss.Controls;
using Teltenix.Moss.Converters;
using Teltenix.Moss.Models;
using Xamarin.Forms;
using Xunit;

namespace Teltenix.Moss.Tests
{
    public class ConvertersTests
    {
        /// <summary>
        /// The target type is typeof(object) and the parameter is null, so each result depends only
        /// on the value and the invariant culture passed here.
        /// </summary>
        private static object Convert(IValueConverter c, object value) => c.Convert(value, typeof(object), null, CultureInfo.InvariantCulture);

        [Fact]
        public void DateToString_TodayShowsTheTime_OtherDaysTheDayToo_NonDatesNothing()
        {
            var saved = CultureInfo.CurrentCulture;
            // The expected strings use invariant month names, so the current culture is switched
            // for the test and put back in finally, even when an assert fails.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var c = new DateToStringConverter();
                Assert.Equal("14:05", Convert(c, DateTime.Today.AddHours(14).AddMinutes(5)));
                Assert.Equal("03 Mar 14:05", Convert(c, new DateTime(2020, 3, 3, 14, 5, 0)));
                // A string that merely looks like a date is not a DateTime, so the result is the
                // empty string.
                Assert.Equal("", Convert(c, "2020-03-03"));
            }
            finally { CultureInfo.CurrentCulture = saved; }
        }

        [Fact]
        public void TypeToColor_AnythingButAMeasureTypeIsWhite()
        {
            // The three measure types read Application.Current's resources, which need the Forms platform:
            // the job tests cover them.
            var c = new TypeToColorConverter();

            // Casting 7 gives a value outside the three measure types named in the next test, so
            // no resources are read.
            Assert.Equal(Color.White, Convert(c, (MeasureType)7));
            Assert.Equal(Color.White, Convert(c, null));
        }

        [Fact]
        public void TypeToName_EachTypeTakesItsTranslatedButtonText_AnythingElseEmpty()
        {
            // Internal class (named from App.xaml): created by reflection.
            var c = (IValueConverter)Activator.CreateInstance(
                typeof(App).Assembly.GetType("Teltenix.Moss.Converters.TypeToNameConverter"), nonPublic: true);

            var names = new[] { Convert(c, MeasureType.Static), Convert(c, MeasureType.Dynamic), Convert(c, MeasureType.Posturo) };

            Assert.Equal(new object[] { Traduction.Traduire("statbutton"), Traduction.Traduire("dynamicbutton"), Traduction.Traduire("posturbutton") }, names);
            Assert.All(names, n => Assert.False(string.IsNullOrEmpty((string)n)));
            // Three distinct texts show that no two measure types share a button text.
            Assert.Equal(3, new System.Collections.Generic.HashSet<object>(names).Count);
            Assert.Equal("", Convert(c, (MeasureType)7));
            Assert.Equal("", Convert(c, 1));
        }

        [Fact]
        public void IntToRowDefinition_ANumberBecomesAnAbsoluteHeight()
        {
            var c = new IntToRowDefinitionConverter();

            Assert.Equal(new GridLength(48, GridUnitType.Absolute), Convert(c, 48d));
            // A boxed int and a boxed double both give the same absolute height of 48.
            Assert.Equal(new GridLength(48, GridUnitType.Absolute), Convert(c, 48));
        }

        [Theory]
        [InlineData(true, CameraState.Started)]
        [InlineData(false, CameraState.Stopped)]
        public void BoolToCameraState(bool on, CameraState expected)
        {
            Assert.Equal(expected, Convert(new BoolToCameraStateConverter(), on));
        }
    }
}
