/*
 * Wraps a node and tracks its request state for this client. Local value writes are checked,
 * applied at once and sent to the server through UpdatePacketSender, and function nodes run
 * through ExecutingFunctionsTracker. Server feedback moves NodeState through UpdateValueFromServer
 * and the On methods, and each real state change raises NodeStateChanged. Type, name, value and
 * other node data come from the wrapped base node. The Value setter throws, so writes go through
 * SetValue or Set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talvenor.Api;
using Talvenor.Client.Functions;
using Talvenor.Client.Helpers;
using Talvenor.Client.ValueUpdates;
using Talvenor.Helpers;
using Talvenor.Node;
using Talvenor.Value;
using CommonLib.Logging;

namespace Talvenor.Client.Node
{
	public enum ClientNodeState
	{
		Idle,
		Requesting,
		ChangingValue,
		DeviceProcessing,
		Error,
		Offline
	}
	
	public class ClientNode : ITalvenorNode
	{
		private readonly ITalvenorNode _baseNode;
		private readonly UpdatePacketSender _updatePacketSender;
		private readonly ExecutingFunctionsTracker _executingFunctionsTracker;
		private ClientNodeState _nodeState;
		private readonly CommonLib.Logging.ILogger _logger = Logger.Get<TalvenorClient>();

		internal ClientNode(ITalvenorNode baseNode, UpdatePacketSender updatePacketSender, ExecutingFunctionsTracker executingFunctionsTracker)
		{
			// _nodeState starts at Idle, the enum's first value, so this call returns at the
			// equality check without logging or raising. As a result it never reads Name before
			// _baseNode is set.
			SetState(ClientNodeState.Idle);
			_baseNode = baseNode;
			_updatePacketSender = updatePacketSender;
			_executingFunctionsTracker = executingFunctionsTracker;
		}

		public ITalvenorNode BaseNode => _baseNode;

		private void ValidateNewValueForNode(ITalvenorValue newValue)
		{
			// Validate the value
			if (newValue == null)
			{
				throw new ArgumentNullException(nameof(newValue));
			}

			// The types must match exactly; no conversion is tried.
			if (Value.Type != newValue.Type)
			{
				throw new InvalidOperationException($"Cannot assign {newValue.Type} to {Value.Type}");
			}
		}

		/// <summary>
		/// Applies a value pushed by the server and returns the node to Idle. An equal value is
		/// ignored and leaves NodeState as it was. For example, the node stays Requesting when a
		/// local SetValue already stored that value.
		/// </summary>
		public void UpdateValueFromServer(ITalvenorValue newValue)
		{
			ValidateNewValueForNode(newValue);

			if (Value.IsEqualTo(newValue))
			{
				return;
			}

			_baseNode.SetValue(newValue);
			SetState(ClientNodeState.Idle);
		}

		public void SetValue(ITalvenorValue value)
		{
			ValidateNewValueForNode(value);

			// Check if node is read only
			if (IsReadOnly)
			{
				throw new InvalidOperationException("Cannot set value of ReadOnly node");
			}

			// Set value
			if (Value.IsEqualTo(value))
			{
				return;
			}

			// Listeners see the requested value before the state changes and the request is sent.
			// The base node is updated last, so it holds the new value before the server confirms
			// it.
			ValueRequested.SafeRaiseEvent(this, value);
			_logger.Info("Update value of node {0} to '{1}'", Name, value );
			SetState(ClientNodeState.Requesting);
			_updatePacketSender.RequestValueChange(this, value);
			_baseNode.SetValue(value);
		}

		#region NodeState

		public event EventHandler<ClientNodeState> NodeStateChanged;

		public event EventHandler<ITalvenorValue> ValueRequested;

		#endregion

		#region ITalvenorNode

		public void Set<TValue>(TValue value)
		{
			// Values that are already Talvenor values pass through unchanged. Other CLR values are
			// converted by CSharpTypeResolver.
			if(value is ITalvenorValue talvenorValue)
			{
				SetValue(talvenorValue);
				return;
			}
			
			var baseValue = CSharpTypeResolver.CreateValue<TValue>(value);
			SetValue(baseValue);
		}
		
		public NodeType Type => _baseNode.Type;
		public IThing Thing => _baseNode.Thing;
		public NodeId NodeId => _baseNode.NodeId;
		public bool IsReadOnly => _baseNode.IsReadOnly;
		public string Name => _baseNode.Name;
		public TalvenorUnit UnitType => _baseNode.UnitType;
		public NodeKind Kind => _baseNode.Kind;
		public ITalvenorValue Value
		{
			get => _baseNode.Value;
			set => throw new InvalidOperationException();
		}

		#endregion

		public void OnServerReceivedValueRequest()
		{
			SetState(ClientNodeState.ChangingValue);
		}

		public void OnNodeUpdatedSuccessfully()
		{
			SetState(ClientNodeState.Idle);
		}

		public void OnNodeError()
		{
			SetState(ClientNodeState.Error);
		}

		public ClientNodeState NodeState => _nodeState;

		internal void SetState(ClientNodeState newState)
		{
			if (newState == _nodeState)
				return; //Don't raise event if state is the same

			_logger.Info("Changed node '{0}' state: {1} -> {2}", Name, _nodeState, newState);
			_nodeState = newState;
			NodeStateChanged.SafeRaiseEvent(this, newState);
		}

		#region Execute

		public Task<ITalvenorValue> Execute(params ITalvenorValue[] args)
		{
			// Copies the arguments and uses no cancellation and a ten-second timeout.
			return Execute(args.ToArray(), CancellationToken.None, TimeSpan.FromSeconds(10));
		}
		
		public Task<ITalvenorValue> Execute(Action<ClientNodeState> executionStateCallback)
		{
			return Execute(new ITalvenorValue[0], CancellationToken.None, TimeSpan.FromSeconds(10), executionStateCallback);
		}

		public Task<ITalvenorValue> Execute(IReadOnlyList<ITalvenorValue> args, CancellationToken token, TimeSpan timeout, Action<ClientNodeState> executionStateCallback = null)
		{
			// Only Function nodes are executable functions. Any other node type throws before a
			// request is sent.
			if (Type != NodeType.Function)
			{
				throw new InvalidOperationException($"Execute called on non function node");
			}
			// The tracker moves the node to Requesting. When the server reports the result, it
			// moves the node to Idle on success or Error on failure.
			return _executingFunctionsTracker.RequestFunctionExecution(this, args, timeout, token, executionStateCallback);
		}

		#endregion
	}
}
