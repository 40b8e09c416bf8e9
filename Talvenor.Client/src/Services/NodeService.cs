/*
 * Keeps the client's list of nodes in step with packets from the server and tells listeners about
 * each change. A successful login acknowledgement is treated as the full node set. Update packets
 * carry value-set results, added and removed nodes, new values and function responses, applied in
 * that order. Every node is built around one shared update sender and one function tracker, so
 * outgoing changes and function calls from all nodes pass through the same objects. Lookups take
 * one lock, while value updates, result callbacks and NodeListChanged events run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talvenor.Api;
using Talvenor.Api.Enums;
using Talvenor.Api.Helpers;
using Talvenor.Api.Login;
using Talvenor.Api.NodeUpdates;
using Talvenor.Api.ThingManagement;
using Talvenor.Client.Functions;
using Talvenor.Client.Helpers;
using Talvenor.Client.Node;
using Talvenor.Client.ValueUpdates;
using Talvenor.Connection;
using Talvenor.Helpers;
using Talvenor.Node;

namespace Talvenor.Client.Services
{
    public class NodeService : INodeService, IDisposable
    {
        private readonly List<ClientNode> _availableNodes = new List<ClientNode>();
        /// <summary>
        /// Guards _availableNodes; every read or change of the list takes it. AddNode takes it
        /// again while AddOrUpdateNodes already holds it, which the reentrant Monitor lock allows.
        /// </summary>
        private readonly object _nodesLock = new object();
        private readonly UpdatePacketSender _updatePacketSender;
        private readonly ExecutingFunctionsTracker _executingFunctionsTracker;
        private readonly IClientConnectionHandler _clientConnectionHandler;
        /// <summary>
        /// Set at the end of Dispose. Once it is set, ProcessUpdateAck, RemoveNode and RemoveNodes
        /// return quietly, while ProcessInitialPacket, ProcessUpdatePacket, GetByName and All throw
        /// ObjectDisposedException.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Passes straight through to the one update sender that every node created here shares.
        /// </summary>
        public bool AutomaticUpdatesEnabled
        {
            get => _updatePacketSender.AutomaticUpdatesEnabled;
            set => _updatePacketSender.AutomaticUpdatesEnabled = value;
        }

        /// <summary>
        /// Starts true and changes only through Start/StopReceivingChangeNotifications, which also
        /// send the new state to the server.
        /// </summary>
        public bool NodeChangeSubscriptionEnabled { get; private set; } = true;

        /// <summary>
        /// Builds the update sender from the connection handler and the function tracker on top of
        /// that sender; both are later handed to every ClientNode.
        /// </summary>
        public NodeService(IClientConnectionHandler clientConnectionHandler)
        {
            _clientConnectionHandler = clientConnectionHandler;
            _updatePacketSender = new UpdatePacketSender(_clientConnectionHandler);
            _executingFunctionsTracker = new ExecutingFunctionsTracker(_updatePacketSender);
        }

        /// <summary>
        /// Manual sending is allowed only while automatic updates are off; otherwise it throws
        /// before anything is sent. Being async void, the send cannot be awaited by the caller.
        /// </summary>
        public async void SendUpdates()
        {
            if (AutomaticUpdatesEnabled)
            {
                throw new InvalidOperationException("Cannot manually send updates when AutomaticUpdatesEnabled is true");
            }

            await _updatePacketSender.SendUpdates();
        }

        /// <summary>
        /// Failed logins change nothing. On success the packet's nodes are taken as the full set:
        /// with A, B, C held and B, C, D received, D is added, B and C are compared by value, and A
        /// is removed.
        /// </summary>
        public void ProcessInitialPacket(UserSessionCreateAckPacket userSessionCreateAck)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(NodeService));
            }
            if (userSessionCreateAck.Type != LoginResponseType.Success)
            {
                return;
            }

            var newNodeList = ConversionHelpers.ToNodeList(userSessionCreateAck.Nodes);
            var nodesThatNoLongerExist = FindNodesThatNoLongerExist(newNodeList);

            AddOrUpdateNodes(newNodeList);
            RemoveNodes(nodesThatNoLongerExist);
        }

        /// <summary>
        /// Returns the IDs held now but absent from newNodeList. The result is copied to a
        /// read-only list while the lock is held, so later list changes do not affect it.
        /// </summary>
        private IReadOnlyList<NodeId> FindNodesThatNoLongerExist(IReadOnlyList<ITalvenorNode> newNodeList)
        {
            IReadOnlyList<NodeId> nodeIdsToRemove;
            lock (_nodesLock)
            {
                nodeIdsToRemove = _availableNodes.Select(n => n.NodeId)
                    .Except(newNodeList.Select(n => n.NodeId)).ToList().AsReadOnly();
            }

            return nodeIdsToRemove;
        }

        /// <summary>
        /// Adds run before value updates, so a value for a node introduced in the same packet finds
        /// it. Removals also run before value updates, so values for nodes removed in the same
        /// packet are skipped.
        /// </summary>
        public void ProcessUpdatePacket(UpdateNodesFromThingPacket updateNodesFromThingPacket)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(NodeService));
            }
            HandleValueUpdateResults(updateNodesFromThingPacket.UpdateResults);
            AddOrUpdateNodes(ConversionHelpers.ToNodeList(updateNodesFromThingPacket.NewNodes));
            RemoveNodes(updateNodesFromThingPacket.RemovedNodes);
            UpdateValues(updateNodesFromThingPacket.ValueUpdates);
            HandleFunctionExecutionResponses(updateNodesFromThingPacket.FunctionExecutionResponses);
        }
        
        private void HandleFunctionExecutionResponses(
            IReadOnlyList<FunctionExecutionResponseItem> executionResponses)
        {
            foreach (var response in executionResponses)
            {
                _executingFunctionsTracker.ReportFunctionResult(response);
            }
        }

        /// <summary>
        /// Reports the outcome of earlier value sets to each matching node, skipping results for
        /// unknown IDs. An unknown result type throws, which stops the remaining items and the rest
        /// of ProcessUpdatePacket.
        /// </summary>
        private void HandleValueUpdateResults(IReadOnlyList<NodeUpdateResultItem> valueSetResults)
        {
            foreach (var nodeUpdateResultItem in valueSetResults)
            {
                var nodeId = nodeUpdateResultItem.NodeId;
                var result = nodeUpdateResultItem.Result;

                ClientNode updateNode;
                lock (_nodesLock)
                {
                    updateNode = _availableNodes.FirstOrDefault(n => n.NodeId.IsEqual(nodeId));
                }
                if (updateNode == null)
                {
                    continue;
                }

                switch (result.ResultType)
                {
                    case DeviceNodeUpdateResultType.Failure:
                        updateNode.OnNodeError();
                        break;
                    case DeviceNodeUpdateResultType.Success:
                        updateNode.OnNodeUpdatedSuccessfully();
                        break;
                    default:
                        throw new InvalidOperationException($"Unknown result type: {result.ResultType}");
                }
            }
        }

        /// <summary>
        /// Unknown IDs become new ClientNodes. A known ID whose value differs is set back to Idle
        /// and gets a queued value update; an equal value is left alone. The event lists only new
        /// nodes and is raised after the lock is released, even when none were added. Queued values
        /// then go through UpdateValues, which raises a second event.
        /// </summary>
        private void AddOrUpdateNodes(IReadOnlyList<ITalvenorNode> nodesToAdd)
        {
            if (nodesToAdd.Count == 0)
            {
                return;
            }

            var addedNodes = new List<ClientNode>();
            List<ValueUpdateItem> updateValues = null;
            lock (_nodesLock)
            {
                foreach (var nodeToAdd in nodesToAdd)
                {
                    var availableNode = _availableNodes.FirstOrDefault(n => n.NodeId.IsEqual(nodeToAdd.NodeId));
                    if (availableNode == null)
                    {
                        var newNode = AddNode(nodeToAdd);
                        addedNodes.Add(newNode);
                        continue;
                    }

                    if (availableNode.Value.IsEqualTo(nodeToAdd.Value))
                    {
                        continue;
                    }
                    
                    availableNode.SetState(ClientNodeState.Idle);
                    updateValues ??= new List<ValueUpdateItem>();
                    updateValues.Add(new ValueUpdateItem(nodeToAdd.NodeId, nodeToAdd.Value));
                }
            }

            NodeListChanged.SafeRaiseEvent(this, new NodeListChangedArgs(addedNodes, null, null));
            UpdateValues(updateValues);
        }

        /// <summary>
        /// Creates a ClientNode that shares this service's sender and tracker and appends it;
        /// callers first check that the ID is not already held.
        /// </summary>
        private ClientNode AddNode(ITalvenorNode nodeToAdd)
        {
            var node = new ClientNode(nodeToAdd, _updatePacketSender, _executingFunctionsTracker);
            lock (_nodesLock)
            {
                _availableNodes.Add(node);
            }

            return node;
        }

        private void RemoveNode(ClientNode nodeToRemove)
        {
            if (_isDisposed)
            {
                return;
            }
            lock (_nodesLock)
            {
                _availableNodes.Remove(nodeToRemove);
            }
        }

        /// <summary>
        /// IDs with no matching node are dropped, so the event reports only nodes actually removed.
        /// For example, asked to remove A and X with only A held, the event carries A alone.
        /// </summary>
        private void RemoveNodes(IReadOnlyList<NodeId> nodeIdsToRemove)
        {
            if (_isDisposed)
            {
                return;
            }
            if (nodeIdsToRemove.Count == 0)
            {
                return;
            }

            var nodesToRemove = new List<ClientNode>();
            lock (_nodesLock)
            {
                foreach (var nodeId in nodeIdsToRemove)
                {
                    var nodeToRemove = _availableNodes.FirstOrDefault(n => n.NodeId.IsEqual(nodeId));
                    if (nodeToRemove != null)
                    {
                        nodesToRemove.Add(nodeToRemove);
                    }
                }
            }

            foreach (var node in nodesToRemove)
            {
                RemoveNode(node);
            }

            var nodeIdsRemoved = nodesToRemove.Select(n => n.NodeId).ToArray();
            NodeListChanged.SafeRaiseEvent(this, new NodeListChangedArgs(null, nodeIdsRemoved, null));
        }

        public void ProcessUpdateAck(UpdateNodesFromUserAck updateNodesFromUserAck)
        {
            if (_isDisposed)
            {
                return;
            }

            // Tells the update sender that the packet with this ID was confirmed by the server.
            _updatePacketSender.OnUpdateConfirmed(updateNodesFromUserAck.PacketId);
        }

        /// <summary>
        /// Null or empty input does nothing. Each value goes to its node through
        /// UpdateValueFromServer outside the lock, and IDs not held are skipped, yet the event
        /// still carries the whole input list.
        /// </summary>
        private void UpdateValues(IReadOnlyList<ValueUpdateItem> valueUpdates)
        {
            if (valueUpdates == null || !valueUpdates.Any())
            {
                return;
            }

            foreach (var valueUpdateItem in valueUpdates)
            {
                var nodeIdToUpdate = valueUpdateItem.NodeId;
                var value = valueUpdateItem.Value;

                ClientNode availableNode;
                lock (_nodesLock)
                {
                    availableNode = _availableNodes.FirstOrDefault(n => n.NodeId.IsEqual(nodeIdToUpdate));
                }

                if (availableNode == null)
                {
                    continue;
                }

                availableNode.UpdateValueFromServer(value);
            }
            
            NodeListChanged.SafeRaiseEvent(this, new NodeListChangedArgs(null, null, valueUpdates));
        }

        /// <summary>
        /// Returns the first node whose Name is an exact ordinal match, and throws rather than
        /// returning null when none matches.
        /// </summary>
        public ClientNode GetByName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(NodeService));
            }
            lock (_nodesLock)
            {
                var node = _availableNodes.FirstOrDefault(n => n.Name == name);
                if (node == null)
                {
                    throw new InvalidOperationException($"Failed to find node {name} in nodes");
                }

                return node;
            }
        }

        public ClientNode this[string name] => GetByName(name);

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the list keeps
        /// changing.
        /// </summary>
        public IReadOnlyList<ClientNode> All
        {
            get
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(nameof(NodeService));
                }
                lock (_nodesLock)
                {
                    return _availableNodes.ToArray();
                }
            }
        }

        public event EventHandler<NodeListChangedArgs> NodeListChanged;

        public void StopReceivingChangeNotifications()
        {
            NodeChangeSubscriptionEnabled = false;
            SendUpdateSubscriptionState();
        }

        public void StartReceivingChangeNotifications()
        {
            NodeChangeSubscriptionEnabled = true;
            SendUpdateSubscriptionState();
        }

        /// <summary>
        /// Sends the current NodeChangeSubscriptionEnabled value without being awaited by the
        /// caller, since the method is async void.
        /// </summary>
        public async void SendUpdateSubscriptionState()
        {
            var updateSubscriptionPacket = new UpdateClientNodeSubscriptionPacket(NodeChangeSubscriptionEnabled);
            await _clientConnectionHandler.SendPacketAsync(updateSubscriptionPacket);
        }

        /// <summary>
        /// Disposes the update sender first, then empties the node list under the lock. _isDisposed
        /// is set last, so All can still be read for the snapshot.
        /// </summary>
        public void Dispose()
        {
            _updatePacketSender.Dispose();
            
            lock (_nodesLock)
            {
                var availableNodes = this.All;
                _availableNodes.Clear();
                foreach (var talvenorNode in availableNodes)
                {
                    RemoveNode(talvenorNode);
                }
            }
            _isDisposed = true;
        }
    }
}
