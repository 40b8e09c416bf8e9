/*
 * Produces a random string whose length the caller specifies.
 */
namespace Talvenor.Common
{
    public interface  IRandomStringGenerator
    {
        string GetRandomString(int length);
    }
}
