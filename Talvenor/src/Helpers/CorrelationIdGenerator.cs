/*
 * Hands out sequential 16-bit ids starting at 1, with the lock serializing each
 * read-and-increment.
 */
namespace Talvenor.Helpers
{
    public class CorrelationIdGenerator
    {
        private ushort _current = 1;
        private readonly object _lock = new object();

        public ushort GetNext()
        {
            lock (_lock)
            {
                return _current++;
            }
        }
    }
}
