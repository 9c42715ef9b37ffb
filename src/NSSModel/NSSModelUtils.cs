using System.Threading;

namespace NSSModel
{
    public class NSSModelUtils
    {
        public const int InfiniteTimeout = Timeout.Infinite;

        /// <summary>
        /// Blocks until the handle is signalled or the timeout (milliseconds) passes; false on
        /// timeout.
        /// </summary>
        public static bool Wait(WaitHandle Handle, int Timeout)
        {
            return Handle.WaitOne(Timeout);
        }
    }
}
