/*
 * Base view models for dialogs shown by DialogManager, one without a result and one with a result
 * of type T. Each wraps a TaskCompletionSource whose task DialogManager awaits. TryClose completes
 * that task with a result, while cancelling the exposed CancellationTokenSource cancels it
 * instead.
 */
using Caliburn.Micro;
using ReaderStartV3.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace ReaderStartV3.Caliburn
{
    public abstract class DialogViewModel : Screen, ICancelDialog
    {
        /// <summary>
        /// The int value is never surfaced; DialogTask exposes only completion as a plain Task.
        /// </summary>
        private readonly TaskCompletionSource<int> _taskCompletionSource;

        internal Task DialogTask => _taskCompletionSource.Task;

        public CancellationTokenSource CancellationTokenSource { get; }

        protected DialogViewModel()
        {
            _taskCompletionSource = new TaskCompletionSource<int>();
            CancellationTokenSource = new CancellationTokenSource();

            // TrySetCanceled does nothing if TryClose already ran, and later TryClose calls do
            // nothing after a cancel, so whichever comes first wins. The task completes once, so a
            // closed instance shown again returns at once.
            CancellationTokenSource.Token.Register(() => { _taskCompletionSource.TrySetCanceled(); });
        }

        protected void TryClose()
        {
            _taskCompletionSource.TrySetResult(0);
        }
    }

    public abstract class DialogViewModel<T> : Screen, ICancelDialog
    {
        private readonly TaskCompletionSource<T> _taskCompletionSource;

        internal Task<T> DialogTask => _taskCompletionSource.Task;

        public CancellationTokenSource CancellationTokenSource { get; }

        protected DialogViewModel()
        {
            _taskCompletionSource = new TaskCompletionSource<T>();
            CancellationTokenSource = new CancellationTokenSource();

            CancellationTokenSource.Token.Register(() => { _taskCompletionSource.TrySetCanceled(); });
        }

        protected void TryClose(T result)
        {
            _taskCompletionSource.TrySetResult(result);
        }

        /// <summary>
        /// Closes without a choice (cancel): ShowDialogAsync&lt;T&gt; returns default(T).
        /// </summary>
        protected void TryClose()
        {
            TryClose(default(T));
        }
    }
}
