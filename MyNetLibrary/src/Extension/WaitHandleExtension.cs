using System.Threading;
using System.Threading.Tasks;

namespace MyNetLibrary.Extension
{
    public static class WaitHandleExtension
    {
        /// <summary>
        /// A task that completes when the handle is signalled.
        /// </summary>
        public static Task ToTask(this WaitHandle waitHandle)
        {
            var tcs = new TaskCompletionSource<bool>();
            ThreadPool.RegisterWaitForSingleObject(waitHandle,
                (state, timedOut) => tcs.TrySetResult(true), null, Timeout.Infinite, true);
            return tcs.Task;
        }
    }
}
