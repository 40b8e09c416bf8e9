using AsyncMqtt.Mqtt;

namespace Talvenor.Connection.Helpers
{
    /// <summary>
    ///     Represents data that is returned by query that can either time-out/return some technical error, no response,
    ///     or return valid associated response
    /// </summary>
    /// <typeparam name="T">Response data</typeparam>
    public class Response<T> where T : class
    {
        /// <summary>
        /// Type is Success even when result is null, so callers should check Type rather than Result.
        /// </summary>
        public Response(T result)
        {
            Result = result;
            Type = MqttResultType.Success;
        }

        public Response(MqttResultType error)
        {
            // An error response can never carry Success; Success is reserved for the constructor that takes
            // a result.
            if(error == MqttResultType.Success)
                throw new System.ArgumentException();

            Type = error;
        }

        /// <summary>
        ///     Gets response type of request.
        /// </summary>
        public MqttResultType Type { get; private set; }

        /// <summary>
        ///     Gets request-result data.
        /// </summary>
        public T Result { get; private set; }

        public static Response<T> Success(T result) { return new Response<T>(result); }

        public static Response<T> Timeout() { return new Response<T>(MqttResultType.Timeout); }

        public static Response<T> Cancelled() { return new Response<T>(MqttResultType.Cancelled); }
    }
}
