/*
 * Builds threads whose entry delegate runs inside a wrapper that hands any exception to
 * ExceptionsHandling.HandleException. Create makes an unstarted thread and stores a ThreadProc
 * holding the delegate in a named data slot of the calling thread, keyed by the new thread's hash
 * code. The Run extension looks that ThreadProc up again and starts the thread with it as the
 * start parameter. Slot data belongs to the thread that set it, so Run must be called from the
 * thread that called Create. The slot is freed once the new thread begins, or when starting fails.
 */
using System.Threading;
using lanbenia.techbase.exceptions.ExceptionsHandling;

namespace lanbenia.techbase.threading
{
    public static class SafeCallThread
    {
        /// <summary>
        /// A stackSize of 0 lets the runtime use its default stack size.
        /// </summary>
        public static Thread Create(ThreadStart threadStart, int stackSize = 0)
        {
            var instance = new ThreadProc();

            return instance.Create(threadStart, stackSize);
        }

        public static Thread Create(ParameterizedThreadStart threadStart, int stackSize = 0)
        {
            var instance = new ThreadProc();

            return instance.Create(threadStart, stackSize);
        }

        public static Thread? Run(ThreadStart threadStart, int stackSize = 0)
        {
            return null;
        }

        public static Thread? Run(ParameterizedThreadStart threadStart, object parameter, int stackSize = 0)
        {
            return null;
        }

        /// <summary>
        /// Valid only for a thread made by the ThreadStart overload of Create; for any other thread
        /// ThreadProc.Run throws InvalidOperationException.
        /// </summary>
        public static void Run(this Thread thread)
        {
            SafeCallThread.ThreadProc.Run(thread);
        }

        public static void Run(this Thread thread, object parameter)
        {
            SafeCallThread.ThreadProc.Run(thread, parameter);
        }

        /// <summary>
        /// Each instance serves one thread, carrying the entry delegate and the parameter from
        /// Create to Execute.
        /// </summary>
        private class ThreadProc : IDisposable
        {
            private Delegate? _threadEntry;
            private object? _threadParameter;
            private string? _threadSlotName;

            ~ThreadProc()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// AllocateNamedDataSlot throws if a slot with that name is already allocated, so two
            /// unstarted threads with equal hash codes cannot both be created.
            /// </summary>
            public Thread Create(Delegate? threadEntry, int stackSize)
            {
                if (_threadEntry != null)
                {
                    throw new InvalidOperationException();
                }

                // Execute matches ParameterizedThreadStart, so the new thread receives this
                // ThreadProc through Start.
                var thread = new Thread(Execute, stackSize);

                string threadSlotName = MakeThreadSlotName(thread);

                var slot = Thread.AllocateNamedDataSlot(threadSlotName);
                _threadSlotName = threadSlotName;
                Thread.SetData(slot, this);

                _threadEntry = threadEntry;
                return thread;
            }

            public static void Run(Thread thread)
            {
                var threadProc = SafeCallThread.ThreadProc.GetThreadProc(thread);
                if (!(threadProc._threadEntry is ThreadStart))
                {
                    throw new InvalidOperationException();
                }

                SafeCallThread.ThreadProc.RunThread(thread, threadProc);
            }

            public static void Run(Thread thread, object parameter)
            {
                var threadProc = SafeCallThread.ThreadProc.GetThreadProc(thread);
                if (!(threadProc._threadEntry is ParameterizedThreadStart))
                {
                    throw new InvalidOperationException();
                }

                // The parameter is stored before Start so that Execute can read it on the new
                // thread.
                threadProc._threadParameter = parameter;
                SafeCallThread.ThreadProc.RunThread(thread, threadProc);
            }

            protected static void RunThread(Thread thread, ThreadProc threadProc)
            {
                try
                {
                    // If Start throws, for example because the thread has already been started,
                    // the slot is freed before the exception is rethrown.
                    thread.Start(threadProc);
                }
                catch (Exception)
                {
                    threadProc.Dispose();
                    throw;
                }
            }

            protected virtual void Dispose(bool disposing)
            {
                // Clearing the name makes a second call, from Dispose or from the finalizer, do
                // nothing.
                if (!string.IsNullOrEmpty(_threadSlotName))
                {
                    Thread.FreeNamedDataSlot(_threadSlotName);
                    _threadSlotName = null;
                }
            }

            private static string MakeThreadSlotName(Thread thread)
            {
                return $"ThreadSlot#{thread.GetHashCode()}";
            }

            private static SafeCallThread.ThreadProc GetThreadProc(Thread thread)
            {
                // GetNamedDataSlot allocates a slot when none exists, so an unknown thread fails
                // at the data check below.
                var slot = Thread.GetNamedDataSlot(ThreadProc.MakeThreadSlotName(thread));
                if (slot == null)
                {
                    throw new InvalidOperationException();
                }

                SafeCallThread.ThreadProc? threadProc = Thread.GetData(slot) as SafeCallThread.ThreadProc;
                if (threadProc == null)
                {
                    throw new InvalidOperationException();
                }

                return threadProc;
            }

            private static void Execute(object? parameter)
            {
                var threadProc = (ThreadProc?)parameter;
                if (threadProc == null)
                {
                    throw new ArgumentException("Missing parameter");
                }

                var threadEntry = threadProc._threadEntry;
                var threadParameter = threadProc._threadParameter;
                // Frees the slot as soon as the thread is running, so its name can be allocated
                // again.
                threadProc.Dispose();

                try
                {
                    if (threadEntry is ThreadStart threadStart)
                    {
                        threadStart();
                    }
                    else
                    {
                        // The public Create overloads pass either a ThreadStart or a
                        // ParameterizedThreadStart, so any entry that is not the former is treated
                        // as the latter.
                        var parameterizedThreadStart = (ParameterizedThreadStart)threadEntry!;
                        parameterizedThreadStart(threadParameter);
                    }
                }
                catch(Exception ex)                                                                                                         
                {
                    // Catching here stops the exception from leaving the thread as an unhandled
                    // exception, which would end the process.
                    ExceptionsHandling.HandleException(ex);
                }
            }

            public ThreadProc()
            {
            }
        }
    }
}
