// A replacement for the maker's common library (GeneratedCommon), written from this library's
// calls: task and cancellation helpers, and the application that unhandled exceptions are reported to.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GeneratedCommon.Tasks
{
    public static class CancellationTokenExtensions
    {
        /// <summary>
        /// A new source that is cancelled when the token is; cancelling the source leaves the token alone.
        /// </summary>
        public static CancellationTokenSource ToCancellationTokenSourceOneWay(this CancellationToken ct) =>
            CancellationTokenSource.CreateLinkedTokenSource(ct);
    }

    public static class TaskApplicationExtensions
    {
        /// <summary>
        /// Lets the task run unawaited and reports a fault to the application.
        /// </summary>
        public static void FireAndForget(this Task task) =>
            task.ContinueWith(t => ApplicationModel.Application.Current.ReportUnhandledException(t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
    }
}

namespace GeneratedCommon.ApplicationModel
{
    public class Application
    {
        public static Application Current { get; } = new Application();

        /// <summary>
        /// Writes the exception to standard error.
        /// </summary>
        public void ReportUnhandledException(Exception exception) => Console.Error.WriteLine(exception);
    }
}
