using System;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A result that completes once. Each continuation runs once: on completion, or at once when
    /// already complete. Several continuations may wait on one Async.
    /// </summary>
    public class Async
    {
        private bool _isCompleted;
        private Action _continuations;

        public void Complete()
        {
            _isCompleted = true;
            var continuations = _continuations;
            _continuations = null;
            continuations.SafeInvoke();
        }

        public void Wait(Action continuation)
        {
            if (_isCompleted)
                continuation();
            else
                _continuations += continuation;
        }

        public static Async<T> MakePrecompleted<T>(T result) => Async<T>.MakePrecompleted(result);
    }

    public class Async<T> : Async
    {
        private T _result;

        public void Complete(T result)
        {
            _result = result;
            Complete();
        }

        public void Wait(Action<T> continuation) => Wait(() => continuation(_result));

        public static Async<T> MakePrecompleted(T result)
        {
            var async = new Async<T>();
            async.Complete(result);
            return async;
        }
    }
}
