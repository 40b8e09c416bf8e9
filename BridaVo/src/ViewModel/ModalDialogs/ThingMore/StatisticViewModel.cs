using BridaVo.ViewModel.Node;

namespace BridaVo.ViewModel.ModalDialogs.ThingMore
{
    /// <summary>
    /// One row of a thing's statistics: the node's name as caption and the node view model that
    /// shows and updates its value.
    /// </summary>
    internal class StatisticViewModel
    {
        public StatisticViewModel(string caption, NodeBaseViewModel nodeViewModel)
        {
            Caption = caption;
            NodeViewModel = nodeViewModel;
        }

        public string Caption { get; }
        public NodeBaseViewModel NodeViewModel { get; }
    }
}
