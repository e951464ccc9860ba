/*
 * Hands work from any thread back to the main thread: WaitForMainThread puts a fresh Async on a
 * concurrent queue, and Tick drains that queue and completes each Async, running its continuations
 * on the ticking thread.
 */
using System.Collections.Concurrent;
using Zenject;

namespace Fennelia.Utilities
{
    public interface IAsyncTaskProcessor
    {
        /// <summary>
        /// Completes on the main thread, at the processor's next Tick.
        /// </summary>
        Async WaitForMainThread();
    }

    public class AsyncTaskProcessor : IAsyncTaskProcessor, ITickable
    {
        private readonly ConcurrentQueue<Async> _mainThreadWaits = new ConcurrentQueue<Async>();

        public Async WaitForMainThread()
        {
            var wait = new Async();
            _mainThreadWaits.Enqueue(wait);
            return wait;
        }

        public void Tick()
        {
            while (_mainThreadWaits.TryDequeue(out var wait))
            {
                wait.Complete();
            }
        }
    }
}
