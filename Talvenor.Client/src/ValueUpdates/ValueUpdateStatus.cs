/*
 * Two states for value updates: one in progress, or none to send.
 */
namespace Talvenor.Client.ValueUpdates
{
	internal enum ValueUpdateStatus
	{
		InProgress,
		NoUpdateToSend
	}
}
