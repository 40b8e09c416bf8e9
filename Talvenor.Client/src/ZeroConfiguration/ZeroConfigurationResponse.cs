/*
 * Result of a zero-configuration attempt, built only through Success or Failure. Success creates a
 * new instance on each access and carries an empty error string.
 */
namespace Talvenor.Client.ZeroConfiguration
{
    public class ZeroConfigurationResponse
    {
        private ZeroConfigurationResponse(bool isSuccess, string error = "")
        {
            this.IsSuccess = isSuccess;
            this.Error = error;
        }

        public static ZeroConfigurationResponse Success => new(true);

        public static ZeroConfigurationResponse Failure(string error) => new(false, error);

        public bool IsSuccess { get; }

        public string Error { get; }
    }
}
