// Stands in for Android.OS: the main thread's Looper and Handler (one message queue that the main
// thread runs), Bundle, and the Build facts of the phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    /// <summary>
    /// The main thread's message queue. The phone prepares it on the thread that becomes the main
    /// thread, which then runs Loop until Quit.
    /// </summary>
    public sealed class Looper
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        Looper(Thread thread)
        {
            Thread = thread;
        }

        public static Looper MainLooper { get; private set; }

        internal Thread Thread { get; }

        internal bool IsCurrentThread => Thread == Thread.CurrentThread;

        /// <summary>
        /// Makes the calling thread the main thread, with a SynchronizationContext that posts to its
        /// queue, so that an await on this thread comes back to it.
        /// </summary>
        public static void PrepareMainLooper()
        {
            MainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(MainLooper));
        }

        /// <summary>
        /// Runs the main queue on the calling thread until Quit. An exception from a message ends the
        /// loop and leaves through here, as an uncaught exception stops an Android app.
        /// </summary>
        public static void Loop()
        {
            foreach (var message in MainLooper.queue.GetConsumingEnumerable())
                message();
        }

        public void Quit()
        {
            queue.CompleteAdding();
        }

        internal bool Enqueue(Action message)
        {
            try
            {
                queue.Add(message);
                return true;
            }
            catch (InvalidOperationException)
            {
                // The looper has quit.
                return false;
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    looper.Enqueue(() =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// Posts messages to a looper's queue.
    /// </summary>
    public class Handler
    {
        readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        public bool Post(Action action) => looper.Enqueue(action);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => looper.Enqueue(action));
            return true;
        }
    }

    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => values.Keys;

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        internal void PutString(string key, string value) => values[key] = value;
    }

    public enum BuildVersionCodes
    {
        O = 26,
    }

    public static class Build
    {
        public static class VERSION
        {
            // Android 13.
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)33;
        }

        // From Android O on, the serial number is not readable by apps.
        public static string Serial => "unknown";

        public static string Device => "generic_x86_64";

        public static string Model => "Android phone stand-in";
    }
}
