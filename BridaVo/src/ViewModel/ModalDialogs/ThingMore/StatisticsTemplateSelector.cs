using BridaVo.ViewModel.Node;
using Xamarin.Forms;

namespace BridaVo.ViewModel.ModalDialogs.ThingMore
{
    /// <summary>
    /// A range statistic is drawn as a bar with its value, since only the read-only range view
    /// model has a normalized value; every other statistic is drawn as text.
    /// </summary>
    public class StatisticsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StringViewTemplate { get; set; }
        public DataTemplate RangeViewTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is StatisticViewModel statistic && statistic.NodeViewModel is NodeRangeReadOnlyViewModel)
            {
                return RangeViewTemplate;
            }

            return StringViewTemplate;
        }
    }
}
