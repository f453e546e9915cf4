/*
 * Maps each item to a view by its view model's type: static models get AnalyseStaticView, posturo
 * models AnalysePosturoView, and a new view is built on every call.
 */
using Teltenix.Moss.UI.MeasureDynamic;
using Teltenix.Moss.UI.MeasurePosturo;
using Teltenix.Moss.UI.MeasureStatic;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.MeasureCarousel
{
    public class MeasureCarouselSelector: DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is AnalyseStaticViewModel)
                return new AnalyseStaticView();

            if (item is AnalysePosturoViewModel)
                return new AnalysePosturoView();

            // Any other item, null included, falls through to the dynamic view.
            return new AnalyseDynamicView();
        }
    }
}
