using AsyncMqtt.Mqtt;

namespace Talvenor.Client.Services
{
    /// <summary>
    /// Holds either a Result with Type Success or an error Type with a null Result.
    /// </summary>
    public class Response<T> where T : class
    {
        public Response(T result)
        {
            Result = result;
            Type = MqttResultType.Success;
        }

        /// <summary>
        /// Only non-Success types are accepted, so a Success response always goes through the result
        /// constructor.
        /// </summary>
        public Response(MqttResultType error)
        {
            if (error == MqttResultType.Success)
            {
                throw new System.ArgumentException();
            }

            Type = error;
        }

        public MqttResultType Type { get; private set; }
        public T Result { get; private set; }

        public static Response<T> Success(T result) => new Response<T>(result);
        public static Response<T> Timeout() => new Response<T>(MqttResultType.Timeout);
        public static Response<T> Cancelled() => new Response<T>(MqttResultType.Cancelled);
    }
}
