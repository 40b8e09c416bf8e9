/*
 * Google sign-in contract; IsSupported reports availability, Login asynchronously yields an
 * OAuthResult.
 */
using System.Threading.Tasks;

namespace BridaVo.Services.Login
{
    public interface IGoogleManager
    {
        Task<OAuthResult> Login();
        void Logout();

        bool IsSupported { get; }
    }
}
