using System;
using System.Threading;
using System.Threading.Tasks;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// The shared inserter of recognised words: each push runs the program's inserter once the
    /// pushes before it have ended (at once when none is pending), so that the keys of two insertions never mix, on the thread
    /// (synchronization context) it was pushed from. The program hands in its inserter at start; the
    /// reason and final character are its metrics values (InsertType, InsertTextType), which it casts back.
    /// </summary>
    public sealed class TextInsertionController
    {
        private readonly object _lock = new object();
        private Task _last = Task.FromResult(true);

        private static TextInsertionController _instance = new TextInsertionController();

        public static TextInsertionController Instance
        {
            get { return _instance; }
        }

        private TextInsertionController()
        {
        }

        /// <summary>Inserts the recognised words into the target: their number, the reason, the final character.</summary>
        public Func<int, Enum, Enum, Task> Inserter { get; set; }

        /// <summary>
        /// Queues the insertion of the numWords words the bubble shows (the inserter reads them from
        /// the page the bubble previews); the task ends when they are inserted.
        /// </summary>
        public Task PushOCRWordToTypeset(object bubble, int numWords, Enum insertReason, Enum finalChar)
        {
            Func<int, Enum, Enum, Task> inserter = Inserter;
            if (inserter == null)
            {
                throw new InvalidOperationException("No inserter was handed to the TextInsertionController.");
            }
            TaskScheduler scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            lock (_lock)
            {
                _last = _last.ContinueWith(previous => inserter(numWords, insertReason, finalChar), CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously, scheduler).Unwrap();
                return _last;
            }
        }
    }
}
