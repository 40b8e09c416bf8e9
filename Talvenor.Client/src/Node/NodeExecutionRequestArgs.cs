/*
 * Wraps a FunctionNodeStateTracker so a pending function call can be passed as one argument
 * object.
 */
using Talvenor.Client.Functions;

namespace Talvenor.Client.Node
{
	internal class NodeExecutionRequestArgs
	{
		public NodeExecutionRequestArgs(FunctionNodeStateTracker functionStateTracker)
		{
			FunctionStateTracker = functionStateTracker;
		}

		public FunctionNodeStateTracker FunctionStateTracker { get; }
	}
}
