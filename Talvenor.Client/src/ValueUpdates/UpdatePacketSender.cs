/*
 * Batches client value changes and function calls into update packets, and allows a new send only
 * while no update is marked in progress. Requests are merged into the current change set. With
 * automatic updates on, each request tries to send; a request that arrives while an update awaits
 * confirmation just stays queued. Each send swaps out the change set, takes the next update id and
 * records that update's nodes, so OnUpdateConfirmed can notify them, clear the in-progress status
 * and send whatever queued up meanwhile. A disconnect drops queued changes, pending ids and the id
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talvenor.Api;
using Talvenor.Api.NodeUpdates;
using Talvenor.Client.Node;
using Talvenor.Connection;
using Talvenor.Connection.DomainObjects;
using Talvenor.Serialization;
using Talvenor.Value;
using CommonLib.Logging;

namespace Talvenor.Client.ValueUpdates
{
    internal class UpdatePacketSender : IDisposable
    {
        private readonly IClientConnectionHandler _clientConnectionHandler;

        private ValueUpdateStatus _status;
        /// <summary>
        /// Starts at 0 and is incremented before each send, so the first update after construction
        /// or a disconnect gets id 1.
        /// </summary>
        private int _currentUpdateId;
        private ClientChangeSet _currentChangeSet = new ClientChangeSet();
        /// <summary>
        /// Maps each sent update id to the nodes whose values it carried, until its confirmation
        /// arrives.
        /// </summary>
        private readonly Dictionary<int, IEnumerable<ClientNode>> _pendingUpdates = new Dictionary<int, IEnumerable<ClientNode>>();
        /// <summary>
        /// Where both locks are held together, _statusLock is taken first, both here and in
        /// SendUpdates.
        /// </summary>
        private readonly object _pendingUpdatesLock = new object();
        private readonly object _statusLock = new object();
        
        private readonly ILogger _logger = Logger.Get<UpdatePacketSender>();

        public UpdatePacketSender(IClientConnectionHandler clientConnectionHandler)
        {
            _clientConnectionHandler = clientConnectionHandler;
            _status = ValueUpdateStatus.NoUpdateToSend;
            // On by default, so every request sends immediately unless an update is already in
            // progress.
            AutomaticUpdatesEnabled = true;
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            _clientConnectionHandler.StateChanged += OnConnectionHandlerStateChanged;
        }

        private void UnsubscribeFromEvents()
        {
            _clientConnectionHandler.StateChanged -= OnConnectionHandlerStateChanged;
        }
        
        private void OnConnectionHandlerStateChanged(object sender, ConnectionStateChangedArgs e)
        {
            if (e.CurrentState == ClientConnectionState.Disconnected)
            {
                // Taken under both locks, as SendUpdates does, so a send or confirmation on another
                // thread never sees the reset half done.
                lock (_statusLock)
                {
                    _status = ValueUpdateStatus.NoUpdateToSend;
                    _currentChangeSet = new ClientChangeSet();
                    lock (_pendingUpdatesLock)
                    {
                        _pendingUpdates.Clear();
                    }
                    _currentUpdateId = 0;
                }
            }
        }

        public bool AutomaticUpdatesEnabled { get; set; }

        public async void RequestValueChange(ClientNode node, ITalvenorValue value)
        {
            lock (_statusLock)
            {
                // Merged under the status lock so it cannot land in a change set that SendUpdates
                // is swapping out at the same moment.
                _currentChangeSet.SetValue(node, value);
            }

            if (AutomaticUpdatesEnabled)
            {
                await SendUpdates();
            }
        }

        public ValueTask<bool> SendUpdates()
        {
            ClientChangeSet changeSetToSend = null;

            lock (_statusLock)
            {
                // A request that arrives here stays in _currentChangeSet and goes out after the
                // pending update is confirmed.
                if (_status == ValueUpdateStatus.InProgress)
                {
                    _logger.Info("Skipped sending update as another update is pending");
                    return new ValueTask<bool>(false);
                }

                // Runs even when the change set is empty; an empty packet is then sent and must be
                // confirmed before the next send.
                _status = ValueUpdateStatus.InProgress;
                Interlocked.Increment(ref _currentUpdateId);

                lock (_pendingUpdatesLock)
                {
                    changeSetToSend = _currentChangeSet;
                    _currentChangeSet = new ClientChangeSet();

                    // The Select is enumerated only when the confirmation arrives; this works
                    // because the swapped-out change set gets no further SetValue calls.
                    var updateNodes = changeSetToSend.ValueUpdates.Select(vu => vu.Node);
                    _pendingUpdates.Add(_currentUpdateId, updateNodes);
                }
            }

            // Returns false only when the send is skipped; otherwise it returns the result of
            // SendPacketAsync.
            return new ValueTask<bool>(SendChangeSet(changeSetToSend));
        }
        
        private Task<bool> SendChangeSet(ClientChangeSet changeSet)
        {
            // The packet carries the id assigned in SendUpdates, which OnUpdateConfirmed later
            // looks up in _pendingUpdates.
            var packet = new UpdateNodesFromUserPacket(_currentUpdateId,
                                                       changeSet.ValueUpdates.Select(u => new ValueUpdateItem(u.Node.NodeId, u.Value)).ToList(),
                                                       changeSet.FunctionExecutionRequest);

            return _clientConnectionHandler.SendPacketAsync(packet);
        }

        public async void RequestFunctionExecution(ClientNode node, uint functionId, IReadOnlyList<ITalvenorValue> arguments)
        {
            lock (_statusLock)
            {
                // Queued under the status lock for the same reason as value changes.
                var functionExecutionRequest = new FunctionExecutionRequestItem(node.NodeId, functionId, arguments);
                _currentChangeSet.AddFunctionExecution(functionExecutionRequest);
            }

            if (AutomaticUpdatesEnabled)
            {
                await SendUpdates();
            }
        }

        /// <summary>
        /// Unknown or repeated ids are ignored. Nodes are notified outside the lock. The in-progress
        /// status is cleared either way; with automatic updates off, queued changes wait for the
        /// next manual SendUpdates.
        /// </summary>
        public async void OnUpdateConfirmed(int updateId)
        {
            IEnumerable<ClientNode> updatedNodes;

            lock (_pendingUpdatesLock)
            {
                if (!_pendingUpdates.TryGetValue(updateId, out updatedNodes))
                {
                    return;
                }

                _pendingUpdates.Remove(updateId);
            }

            foreach (var updatedNode in updatedNodes)
            {
                updatedNode.OnServerReceivedValueRequest();
            }

            bool hasPendingChanges;

            lock (_statusLock)
            {
                // Cleared before the pending check, so the SendUpdates call below is not skipped
                // as in progress.
                _status = ValueUpdateStatus.NoUpdateToSend;
                hasPendingChanges = _currentChangeSet.IsNotEmpty;
            }

            if (!AutomaticUpdatesEnabled)
            {
                return;
            }

            if (hasPendingChanges)
            {
                await SendUpdates();
            }
        }

        public void Dispose()
        {
            // Only detaches from the connection's StateChanged event; queued and pending updates
            // are left as they are.
            UnsubscribeFromEvents();
        }
    }
    
    /// <summary>
    /// Value is settable so ClientChangeSet.SetValue can overwrite a node's queued value in place.
    /// </summary>
    internal class ValueChangeRequest
    {
        public ValueChangeRequest(ClientNode node, ITalvenorValue value)
        {
            Node = node;
            Value = value;
        }

        public ClientNode Node { get; }
        public ITalvenorValue Value { get; set; }
    }
}
