/*
 * Declares the client call that creates a user, which can fail on network errors and accepts
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Talvenor.Api;

namespace Talvenor.Client.Services
{
	public interface ITalvenorClient
	{
		Task<UserCreationResult> CreateUser(UserConfiguration userConfiguration, bool failOnNetworkError = false,
			CancellationToken cancellationToken = default(CancellationToken));
	}
}
