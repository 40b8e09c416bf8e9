/*
 * Asynchronous storage for a token string: set, read and delete.
 */
using System.Threading.Tasks;

namespace BridaVo.Services.Login
{
    public interface ITokenStorage
    {
        Task Set(string token);
        Task<string> Get();
        Task Delete();
    }
}
