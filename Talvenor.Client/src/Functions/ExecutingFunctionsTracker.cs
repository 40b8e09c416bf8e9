using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talvenor.Api.NodeUpdates;
using Talvenor.Client.Node;
using Talvenor.Client.ValueUpdates;
using Talvenor.Node;
using Talvenor.Value;
using CommonLib.Logging;

namespace Talvenor.Client.Functions
{
	/// <summary>
	/// Maps function ids to pending executions so that server responses complete the right Task.
	/// </summary>
	internal class ExecutingFunctionsTracker
	{
		private readonly UpdatePacketSender _updatePacketSender;
		private int _counter;
		private readonly Dictionary<uint, FunctionNodeStateTracker> _executingFunctions = new Dictionary<uint, FunctionNodeStateTracker>();
		private readonly CommonLib.Logging.ILogger _logger = Logger.Get<ExecutingFunctionsTracker>();

		public ExecutingFunctionsTracker(UpdatePacketSender updatePacketSender)
		{
			_updatePacketSender = updatePacketSender;
		}

		private uint GetFunctionId()
		{
			// Ids are unique per tracker instance. After int overflow the cast wraps, so ids can
			// eventually repeat.
			return (uint)Interlocked.Increment(ref _counter);
		}

		public Task<ITalvenorValue> RequestFunctionExecution(ClientNode node, IReadOnlyList<ITalvenorValue> arguments, TimeSpan timeout, CancellationToken token, Action<ClientNodeState> executionStateCallback = null)
		{
			node.SetState(ClientNodeState.Requesting);
			
			var functionId = GetFunctionId();
			var tracker = new FunctionNodeStateTracker(node, arguments, timeout, functionId, token);
			
			// Responses may arrive on another thread, so every access to the dictionary is locked.
			lock (_executingFunctions)
			{
				if (_executingFunctions.ContainsKey(functionId))
				{
					throw new InvalidOperationException($"Function id = {functionId} is already present");
				}
				_executingFunctions.Add(functionId, tracker);
			}

			// A call that times out or is cancelled gets no result, so its entry goes when its Task ends.
			tracker.Task.ContinueWith(_ =>
			{
				lock (_executingFunctions)
				{
					_executingFunctions.Remove(functionId);
				}
			});

			// The tracker is registered before the request is sent, so a fast response always
			// finds it.
			_updatePacketSender.RequestFunctionExecution(node, functionId, arguments);
			return tracker.Task;
		}

		public void ReportFunctionResult(FunctionExecutionResponseItem response)
		{
			FunctionNodeStateTracker tracker;
			lock (_executingFunctions)
			{
				var functionId = response.FunctionId;
				// The entry is removed under the lock, so a duplicate response finds nothing and
				// is only logged.
				if (_executingFunctions.TryGetValue(functionId, out tracker))
				{
					_executingFunctions.Remove(functionId);
				}
			}

			// Reached for unknown or duplicate ids, and for late results of timed-out or cancelled
			// calls, whose entries went when their Task ended.
			if (tracker == null)
			{
				_logger.Error("Server reported result for function node {0}, but execution of that function is not tracked anymore", response.NodeId);
				return;
			}

			// The result ends the request: the node leaves Requesting (Error when the function failed).
			tracker.Node.SetState(response.IsSuccess ? ClientNodeState.Idle : ClientNodeState.Error);
			if (response.IsSuccess)
			{
				tracker.Finish(response.ReturnValue);
			}
			else
			{
				tracker.FinishWithException(response.ErrorMessage);
			}
		}
	}
}
