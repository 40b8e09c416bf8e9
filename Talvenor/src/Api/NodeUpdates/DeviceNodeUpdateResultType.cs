/*
 * Possible outcomes of a device node update: success or failure.
 */
namespace Talvenor.Api.NodeUpdates
{
    public enum DeviceNodeUpdateResultType
    {
        Success,
        Failure,
    }
}
