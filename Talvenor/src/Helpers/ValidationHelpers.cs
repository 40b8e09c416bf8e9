/*
 * Throws for a null server URI or any scheme but mqtt.
 */
using System;

namespace Talvenor.Helpers
{
    public static class ValidationHelpers
    {
        public static void ValidateTalvenorUri(this Uri uri)
        {
            if (uri == null)
            {
                throw new Exception("Server uri not provided");
            }

            if (uri.Scheme != "mqtt")
            {
                throw new InvalidOperationException($"Unsupported protocol {uri.Scheme}");
            }
        }
    }
}
