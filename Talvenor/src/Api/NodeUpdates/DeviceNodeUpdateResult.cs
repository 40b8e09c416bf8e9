/*
 * Outcome of one node update, holding a result type and an optional error message. The message
 * defaults to null when only the type is passed.
 */
using MessagePack;

namespace Talvenor.Api.NodeUpdates
{
    [MessagePackObject]
    public class DeviceNodeUpdateResult
    {
        public DeviceNodeUpdateResult(DeviceNodeUpdateResultType resultType, string errorMessage = null)
        {
            ResultType = resultType;
            ErrorMessage = errorMessage;
        }

        [Key(0)]
        public DeviceNodeUpdateResultType ResultType { get; }

        [Key(1)]
        public string ErrorMessage { get; }

        public override string ToString()
        {
            // On Success the message is left out of the text.
            if (ResultType == DeviceNodeUpdateResultType.Success)
                return ResultType.ToString();

            // For a failure with a null message, the text ends after the colon and space.
            return $"{ResultType}: {ErrorMessage}";
        }
    }
}
