/*
 * Keeps a bindable list of things, each holding view models for its nodes, in step with the
 * current user's node service. The constructor and the user-created handler do a full sync through
 * AddNodes with removeOther set. Node-list change events are applied incrementally on the
 * dispatcher: new nodes are added, value updates are routed through a NodeId dictionary, and
 * removed nodes are dropped. Things and the dictionary are shared state that the add and remove
 * paths update together, and UpdateProperties runs after each batch to refresh the empty flag and
 * the top-item flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonLib.Logging;
using Talvenor.Api.NodeUpdates;
using Talvenor.Client.Node;
using Talvenor.Client.Services;
using Talvenor.Node;
using BridaVo.Services;
using BridaVo.ViewModel.Common;
using BridaVo.ViewModel.Mvvm;
using BridaVo.ViewModel.Node;

namespace BridaVo.ViewModel
{


    class DeviceListPageViewModel : ViewModelBase, IDisposable
    {

        public delegate DeviceListPageViewModel Factory();

        private readonly UserStateProvider _userStateProvider;

        private readonly IDispatcherService _dispatcher;

        private readonly INodeViewModelFactory _nodeViewModelFactory;

        private readonly ThingViewModel.Factory _deviceViewModelFactory;

        private readonly ILogger _logger = Logger.Get<DeviceListPageViewModel>();

        /// <summary>
        /// Kept sorted by thing name: AddNodes inserts each new thing at its ordered position
        /// instead of appending it.
        /// </summary>
        public ObservableCollection<ThingViewModel> Things { get; } = new ObservableCollection<ThingViewModel>();

        /// <summary>
        /// Index from NodeId to a view model held in some thing's Nodes collection, so value
        /// updates don't need to scan every thing; each path that adds or removes a node view model
        /// also changes this index.
        /// </summary>
        private Dictionary<NodeId, NodeBaseViewModel> _nodeViewModelDictionary = new Dictionary<NodeId, NodeBaseViewModel>();

        public DeviceListPageViewModel(
            UserStateProvider userStateProvider,
            IDispatcherService dispatcher,
            AlertProviderViewModel alertProviderViewModel,
            INodeViewModelFactory nodeViewModelFactory,
            ThingViewModel.Factory deviceViewModelFactory)
        {
            _userStateProvider = userStateProvider;
            _dispatcher = dispatcher;
            _nodeViewModelFactory = nodeViewModelFactory;
            _deviceViewModelFactory = deviceViewModelFactory;
            AlertProvider = alertProviderViewModel;

            // Provider events are hooked first, then the current user, if any, is attached and
            // loaded with a full sync; the null check matters because AddNodes reads nodes.Count.
            SubscribeToEvents();

            RegisterForUserEvents(_userStateProvider.User);
            var userNodes = _userStateProvider.User?.Nodes?.All;
            if(userNodes != null)
            {
                AddNodes(userNodes, true);
                UpdateProperties();
            }
            
        }

        public AlertProviderViewModel AlertProvider { get; }

        private bool _hasNoDevices;

        public bool HasNoDevices
        {
            get => _hasNoDevices;
            set => Set(ref _hasNoDevices, value);
        }

        private void OnUserCreated(object sender, TalvenorUser user)
        {
            // A newly created user replaces whatever is shown: with removeOther set, things and
            // nodes not in that user's list are dropped.
            RegisterForUserEvents(user);
            AddNodes(user.Nodes.All, true);
            UpdateProperties();
        }

        private void OnUserRemoved(object sender, TalvenorUser user)
        {
            // Detaching before clearing stops later change events from the departing user from
            // filling the list again.
            UnregisterFromUserEvents(user);
            DisposeThingsViewModels();
            UpdateProperties();
        }

        private void NodeServiceOnNodeListChanged(object sender, NodeListChangedArgs args)
        {
            // The whole batch runs as one dispatched action. Adds go first so that value updates
            // for nodes created in the same batch find them in the dictionary, removals follow,
            // and the flags are refreshed once at the end.
            _dispatcher.BeginInvokeIfRequired(() =>
            {
                AddNodes(args.NewNodes, false);
                UpdateValues(args.ValueUpdates);
                RemoveNodes(args.RemovedNodes);
                UpdateProperties();
            });
        }

        /// <summary>
        /// Merges a node list into Things. With removeOther the list is taken as complete, so
        /// things and nodes missing from it are disposed; without it, existing entries are only
        /// added to or updated. Empty input returns at once, so an empty list removes nothing even
        /// when removeOther is set.
        /// </summary>
        private void AddNodes(IReadOnlyList<ClientNode> nodes, bool removeOther)
        {
            if (nodes.Count == 0) {
                return;
            }

            var filteredNodes = FilterNodes(nodes);

            // The grouping is deferred, so each later query here evaluates it again over
            // filteredNodes.
            var nodesGroupedByThing = filteredNodes.GroupBy(n => n.Thing).OrderBy(g => g.Key.Name);
            if (removeOther)
            {

                // Things whose token matches no incoming group are removed, together with their
                // node view models and dictionary entries.
                var thingsToRemove = Things.Where(n => nodesGroupedByThing.FirstOrDefault(dg => dg.Key.Token == n.Thing.Token) == null).ToList();
                foreach (var thingToRemove in thingsToRemove)
                {
                    Things.Remove(thingToRemove);
                    foreach (var nodeToDispose in thingToRemove.Nodes)
                    {
                        nodeToDispose.Dispose();
                        _nodeViewModelDictionary.Remove(nodeToDispose.Node.NodeId);
                    }
                    thingToRemove.Nodes.Clear();
                }
            }

            // Existing things are updated before new ones are added; in the other order, freshly
            // inserted things would also match this query and be processed a second time.
            var nodesGroupedToUpdate = nodesGroupedByThing.Where(dg => Things.Any(t => t.Thing.Token == dg.Key.Token)); 
            foreach (var thingToUpdate in nodesGroupedToUpdate)
            {
                var thingViewModel = Things.Single(t => t.Thing.Token == thingToUpdate.Key.Token);
                UpdateThingNodes(thingViewModel, thingToUpdate, removeOther);
            }

            // This query is evaluated lazily inside the loop, so each group is checked against
            // Things as it stands after the earlier inserts.
            var nodesGroupedToAdd = nodesGroupedByThing.Where(dg => Things.FirstOrDefault(t => t.Thing.Token == dg.Key.Token) == null);
            foreach (var thingToAdd in nodesGroupedToAdd)
            {
                var thingViewModel = _deviceViewModelFactory(thingToAdd.Key);
                UpdateThingNodes(thingViewModel, thingToAdd, removeOther);

                // Find the position where to insert the device (thing) in the list (must be sorted alphabetically)
                var position = 0;
                // Example: with Alpha and Gamma listed and Beta arriving, Alpha sorts before Beta
                // so position becomes 1; Gamma does not, so Beta is inserted at index 1.
                while (position < Things.Count && Things[position].Thing.Name.CompareTo(thingViewModel.Thing.Name) < 0) {
                    position++;
                }

                Things.Insert(position,thingViewModel);
            }

        } 

        private void UpdateProperties()
        {
            HasNoDevices = Things.Count == 0;

            // Only the first thing gets IsDisplayedOnTop and every other thing is reset, so the
            // flag follows whichever thing sorts first after each batch.
            var topThing = Things.FirstOrDefault();
            if(topThing != null)
                topThing.IsDisplayedOnTop = true;

            foreach (var thing in Things.Skip(1))
            {
                thing.IsDisplayedOnTop = false;
            }
        }

        /// <summary>
        /// Reconciles one thing's node view models with thingNodes. Existing view models get the
        /// new value, and missing ones are created by the factory and indexed. If the factory
        /// returns null, that node stays untracked and later value updates for it are ignored.
        /// </summary>
        private void UpdateThingNodes(ThingViewModel thingViewModel, IEnumerable<ClientNode> thingNodes, bool removeOther)
        {
            var nodes = thingViewModel.Nodes;
            if (removeOther)
            {
                // With removeOther, nodes absent from the new set are removed and disposed here.
                var nodesToRemove = nodes.Where(vmnode => thingNodes.FirstOrDefault(n => vmnode.Node.NodeId.Equals(n.NodeId)) == null).ToList();
                foreach (var nodeToRemove in nodesToRemove)
                {
                    _nodeViewModelDictionary.Remove(nodeToRemove.Node.NodeId);
                    nodes.Remove(nodeToRemove);
                    nodeToRemove.Dispose();
                }
            }

            // New view models are appended only after the loop, so the lookup below matches only
            // view models that existed before this call.
            var nodesToAdd = new List<NodeBaseViewModel>();
            foreach (var node in thingNodes)
            {
                var vmNode = nodes.FirstOrDefault(vm => vm.Node.NodeId.IsEqual(node.NodeId));
                if (vmNode == null)
                {
                    vmNode = _nodeViewModelFactory.CreateNodeViewModel(node, thingViewModel.Thing);
                    if (vmNode != null)
                    {
                        // Dictionary.Add throws if the NodeId is already present, so each NodeId
                        // may be tracked only once across all things.
                        _nodeViewModelDictionary.Add(node.NodeId, vmNode);
                        nodesToAdd.Add(vmNode);
                    }
                }
                else
                    vmNode.UpdateValue(node.Value);
            }

            foreach (var vmNode in nodesToAdd)
            {
                thingViewModel.Nodes.Add(vmNode);
            }
        }

        /// <summary>
        /// Updates for NodeIds missing from the dictionary, such as nodes of filtered-out kinds,
        /// are skipped without notice.
        /// </summary>
        private void UpdateValues(IReadOnlyList<ValueUpdateItem> valueUpdates)
        {
            foreach (var update in valueUpdates)
            {
                var nodeId = update.NodeId;
                var newValue = update.Value;

                // find node view model
                if (_nodeViewModelDictionary.TryGetValue(nodeId, out var nodeViewModel))
                {
                    nodeViewModel.UpdateValue(newValue);
                }
            }
        }

        /// <summary>
        /// Removed ids are grouped by DeviceId and matched against thing tokens; within a thing,
        /// view models are matched by node name.
        /// </summary>
        private void RemoveNodes(IReadOnlyList<NodeId> removedNodeIds)
        {
            if (removedNodeIds.Count == 0) {
                return;
            }

            var tokenVsRemovedNodeIds = removedNodeIds.GroupBy(r => r.DeviceId);
            foreach (var removedNodeIdsOfThing in tokenVsRemovedNodeIds)
            {
                // find thing view model
                var thingViewModel = Things.FirstOrDefault(t => t.Thing.Token == removedNodeIdsOfThing.Key);
                // An unknown thing is logged and skipped, so the rest of the batch still runs.
                if (thingViewModel == null)
                {
                    _logger.Info("Failed to find thing {0} for node removal", removedNodeIdsOfThing.Key);
                    continue;
                }

                var vmNodesToRemove = thingViewModel.Nodes.Where(n => removedNodeIdsOfThing.Any(removed => removed.NodeName == n.Name)).ToList();
                foreach (var vmNodeToRemove in vmNodesToRemove)
                {
                    thingViewModel.Nodes.Remove(vmNodeToRemove);
                    vmNodeToRemove.Dispose();
                    _nodeViewModelDictionary.Remove(vmNodeToRemove.Node.NodeId);
                }

                // remove device from devices if no nodes left
                if (thingViewModel.Nodes.Count == 0)
                {
                    Things.Remove(thingViewModel);
                }
            }
        }

        #region Event Registration and cleanup

        /// <summary>
        /// A null user or node service is tolerated, so the call works with whatever the provider
        /// currently holds.
        /// </summary>
        private void RegisterForUserEvents(TalvenorUser user)
        {
            var nodeService = user?.Nodes;
            if (nodeService == null)
                return;
            // Each call adds the handler once more, so it must be paired with a single
            // UnregisterFromUserEvents for the same user.
            nodeService.NodeListChanged += NodeServiceOnNodeListChanged;
        }

        private void UnregisterFromUserEvents(TalvenorUser user)
        {
            var nodeService = user?.Nodes;
            if (nodeService == null)
                return;
            nodeService.NodeListChanged -= NodeServiceOnNodeListChanged;
        }

        private void SubscribeToEvents()
        {
            _userStateProvider.UserCreated += OnUserCreated;
            _userStateProvider.UserRemoved += OnUserRemoved;
        }

        private void UnsubscribeFromEvents()
        {
            _userStateProvider.UserCreated -= OnUserCreated;
            _userStateProvider.UserRemoved -= OnUserRemoved;
        }

        #endregion

        private IReadOnlyList<ClientNode> FilterNodes(IReadOnlyList<ClientNode> nodes)
        {
            // Only nodes of kind Normal are shown; all other kinds are dropped before grouping.
            return nodes.Where(n => n.Kind == NodeKind.Normal).ToList();
        }

        /// <summary>
        /// Disposes every node view model, then empties Things and the dictionary together so no
        /// stale index entries remain.
        /// </summary>
        private void DisposeThingsViewModels()
        {
            foreach (var thingViewModel in Things)
            {
                foreach (var nodeViewModel in thingViewModel.Nodes)
                {
                    nodeViewModel.Dispose();
                }
                thingViewModel.Nodes.Clear();
            }

            Things.Clear();
            _nodeViewModelDictionary.Clear();
        }

        public void Dispose()
        {
            // Handlers are detached from the provider and from the current user's node service
            // before teardown, so later events no longer reach this instance.
            UnsubscribeFromEvents();

            UnregisterFromUserEvents(_userStateProvider.User);

            DisposeThingsViewModels();
        }

    }
}
