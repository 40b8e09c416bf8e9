/*
 * Maps a client node to the row view model that the node list shows. CreateNodeViewModel first
 * folds read-only and statistics nodes into one flag, then switches on the node type; basic values
 * are switched again on their value type. Every view model built here derives from
 * NodeBaseViewModel, which subscribes to the node's events in its constructor, so the caller owns
 * the result and must dispose it.
 */
using Acr.UserDialogs;
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Navigation;
using BridaVo.Services;

namespace BridaVo.ViewModel.Node
{
    /// <summary>
    /// Picks the view model for a node from its type, its value type and whether it can be
    /// changed. Read-only and statistics nodes get the display-only view models.
    /// </summary>
    internal class NodeViewModelFactory : INodeViewModelFactory
    {
        private readonly IUserDialogs _userDialogs;
        private readonly PopupNavigationManager _popupNavigation;
        private readonly NodeIconProvider _nodeIconProvider;

        public NodeViewModelFactory(IUserDialogs userDialogs, PopupNavigationManager popupNavigation, NodeIconProvider nodeIconProvider)
        {
            _userDialogs = userDialogs;
            _popupNavigation = popupNavigation;
            _nodeIconProvider = nodeIconProvider;
        }

        /// <summary>
        /// Returns null for a node type it has no view model for.
        /// </summary>
        public NodeBaseViewModel CreateNodeViewModel(ClientNode node, IThing thing)
        {
            // A statistics node is display-only even when the node itself is not flagged
            // read-only.
            bool isReadOnly = node.IsReadOnly || node.Kind == NodeKind.Statistics;

            switch (node.Type)
            {
                case NodeType.Function:
                    // Function nodes do not consult isReadOnly, and only this view model receives
                    // the user dialogs service.
                    return new NodeFunctionViewModel(node, thing, _nodeIconProvider, _userDialogs);

                case NodeType.Range:
                    // NodeRangeViewModel casts the node's base node to RangeNode, so only nodes of
                    // the Range type may reach it.
                    return isReadOnly
                        ? new NodeRangeReadOnlyViewModel(node, thing, _nodeIconProvider)
                        : new NodeRangeViewModel(node, thing, _nodeIconProvider);

                case NodeType.Enum:
                    return isReadOnly
                        ? new NodeEnumReadOnlyViewModel(node, thing, _nodeIconProvider)
                        : new NodeEnumViewModel(node, thing, _nodeIconProvider);

                case NodeType.BasicValue:
                    return CreateBasicValueViewModel(node, thing, isReadOnly);

                default:
                    // Callers must handle null, which means the node gets no row view model.
                    return null;
            }
        }

        private NodeBaseViewModel CreateBasicValueViewModel(ClientNode node, IThing thing, bool isReadOnly)
        {
            // The choice rests on the type of the value the node holds at creation time.
            switch (node.Value.Type)
            {
                case TalvenorType.Bool:
                    return isReadOnly
                        ? new NodeBooleanReadOnlyViewModel(node, thing, _nodeIconProvider)
                        : new NodeBooleanViewModel(node, thing, _nodeIconProvider);

                case TalvenorType.Int:
                    // Int and float nodes get the same view model whether or not they are
                    // read-only, since isReadOnly is not passed on.
                    return new NodeIntViewModel(node, thing, _nodeIconProvider);

                case TalvenorType.Float:
                    return new NodeFloatViewModel(node, thing, _nodeIconProvider);

                case TalvenorType.Color:
                    // A read-only colour is shown as text; only the colour editor receives popup
                    // navigation.
                    return isReadOnly
                        ? new NodeStringReadOnly(node, thing, _nodeIconProvider)
                        : new NodeColorViewModel(node, thing, _nodeIconProvider, _popupNavigation);

                case TalvenorType.String:
                    return isReadOnly
                        ? new NodeStringReadOnly(node, thing, _nodeIconProvider)
                        : new NodeStringViewModel(node, thing, _nodeIconProvider);

                // Other value types (date, time span, location) are shown as text only.
                default:
                    return new NodeStringReadOnly(node, thing, _nodeIconProvider);
            }
        }
    }
}
