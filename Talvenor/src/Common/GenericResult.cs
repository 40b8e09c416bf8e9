/*
 * Holds either a success value or an error. The constructor called decides IsSuccess, and the
 * other value stays at its type's default.
 */
namespace Talvenor.Common
{
    public class GenericResult<TSuccess, TError>
    {
        public GenericResult(TSuccess result)
        {
            IsSuccess = true;
            Result = result;
        }

        public GenericResult(TError error)
        {
            IsSuccess = false;
            Error = error;
        }

        public bool IsSuccess { get; private set; }

        public TSuccess Result { get; private set; }

        public TError Error { get; private set; }
    }
}
