/*
 * Holds one pending function call: the node, its arguments and the id that
 * ExecutingFunctionsTracker assigned. It also holds a timed completion source, and the caller
 * awaits that source's Task. The tracker finishes the Task with the server's return value or error
 * text, or the source ends it on timeout or cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talvenor.Api;
using Talvenor.Client.Node;
using Talvenor.Value;
using CommonLib.Tasks;

namespace Talvenor.Client.Functions
{
	internal class FunctionNodeStateTracker
	{
		private readonly TimeSpan _timeout;
		private readonly CancellationToken _cancellationToken;
		private readonly TimeoutTcs<ITalvenorValue> _completionSource;

		public FunctionNodeStateTracker(ClientNode node, IReadOnlyList<ITalvenorValue> arguments, TimeSpan timeout, uint functionId, CancellationToken cancellationToken)
		{
			Node = node;
			Arguments = arguments;
			_timeout = timeout;
			FunctionId = functionId;
			_cancellationToken = cancellationToken;
			_completionSource = new TimeoutTcs<ITalvenorValue>(timeout, null, cancellationToken, tcsName: "tcs_function_tracker")
			{
				ThrowExceptionOnTimeout = true,
			};
		}

		public ClientNode Node { get; }
		public IReadOnlyList<ITalvenorValue> Arguments { get; }
		public uint FunctionId { get; }
		public Task<ITalvenorValue> Task => _completionSource.Task;

		public void Finish(ITalvenorValue value)
		{
			_completionSource.TrySetResult(value);
		}
		
		public void FinishWithException(string message)
		{
			// The server's error text becomes the message of a plain Exception, which is raised
			// when the Task is awaited.
			_completionSource.TrySetException(new Exception(message));
		}
	}
}
