using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using GalvaFen.Core;
using GalvaFen.Droid;
using Phone;
using Xamarin.Forms;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The app on the phone stand-in, started as the phone starts it: a main thread runs the main
    /// queue, and MainActivity is created on it with an Intent and OnCreate. Each start is a new
    /// process to the app: the statics that a new process would not have are cleared first.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        // The files folders of this test run, removed when it ends.
        static readonly string filesRoot = Directory.CreateTempSubdirectory("galvafen-phone-").FullName;

        static AppHost()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(filesRoot, true);
        }

        readonly Thread mainThread;
        readonly Looper looper;
        Exception crash;

        AppHost(string filesDir)
        {
            FilesDir = filesDir;
            using (var prepared = new ManualResetEventSlim())
            {
                mainThread = new Thread(() =>
                {
                    Looper.PrepareMainLooper();
                    prepared.Set();
                    try
                    {
                        Looper.Loop();
                    }
                    catch (Exception e)
                    {
                        crash = e;
                    }
                }) { IsBackground = true, Name = "main" };
                mainThread.Start();
                prepared.Wait();
            }
            looper = Looper.MainLooper;
        }

        /// <summary>The app's files folder (its key chain lives there).</summary>
        public string FilesDir { get; }

        public MainActivity Activity { get; private set; }

        /// <summary>Everything the phone showed since the start, oldest first.</summary>
        public IReadOnlyList<Shown> Shown => Screen.History;

        /// <summary>
        /// Starts the app with these intent extras. With the files folder of an earlier run the app
        /// finds what that run saved (as after a restart of the phone's app); else it starts with an
        /// empty one.
        /// </summary>
        public static AppHost Start(IDictionary<string, string> extras = null, string filesDir = null)
        {
            filesDir = filesDir ?? Directory.CreateDirectory(Path.Combine(filesRoot, Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("ANDROID_FILES_DIR", filesDir);
            // A new process has no manager built yet, no pending notification, no subscriptions, and
            // the system's culture (NewsPage sets the default one).
            CultureInfo.DefaultThreadCurrentCulture = null;
            typeof(ApplicationManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            App.PendingNotification = null;
            var clear = typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            clear.Invoke(clear.IsStatic ? null : MessagingCenter.Instance, null);
            Screen.Clear();
            Xamarin.Essentials.DeviceRequests.Clear();

            var host = new AppHost(filesDir);
            try
            {
                host.Run(() =>
                {
                    var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                    foreach (var extra in extras ?? new Dictionary<string, string>())
                        intent.PutExtra(extra.Key, extra.Value);
                    host.Activity = new MainActivity { Intent = intent };
                    new Instrumentation().CallActivityOnCreate(host.Activity, null);
                });
            }
            catch
            {
                host.Dispose();
                throw;
            }
            return host;
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void Run(Action action) => Run(() =>
        {
            action();
            return Task.CompletedTask;
        });

        public T Run<T>(Func<T> func)
        {
            var result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>Runs the action on the main thread and waits until its task completes.</summary>
        public void Run(Func<Task> action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            new Handler(looper).Post(async () =>
            {
                try
                {
                    await action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            WaitUntil(() => done.Task.IsCompleted, "the main thread to run the action");
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// The T among the pages in view (the current page and the pages that hold it), or null.
        /// </summary>
        public T Visible<T>() where T : Page
        {
            for (Element element = Screen.CurrentPage; element != null; element = element.Parent)
            {
                if (element is T page)
                    return page;
            }
            return null;
        }

        /// <summary>Waits until a T is in view, and gives it.</summary>
        public T WaitForPage<T>() where T : Page
        {
            WaitUntil(() => Visible<T>() != null, "the phone to show " + typeof(T).Name);
            return Visible<T>();
        }

        /// <summary>Queues the answer to the next alert, action sheet or prompt (a button's text).</summary>
        public void Answer(string answer) => Screen.Answer(answer);

        public void WaitUntil(Func<bool> condition, string what)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                if (crash != null)
                    throw new InvalidOperationException("The app stopped on the main thread while waiting for " + what + ".", crash);
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Waited for " + what + "; the phone showed:" + Environment.NewLine + string.Join(Environment.NewLine, Shown));
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Stops the main thread. A Play services state that the test set is put back to available.
        /// </summary>
        public void Dispose()
        {
            looper.Quit();
            mainThread.Join(Timeout);
            GoogleApiAvailability.Instance.State = ConnectionResult.Success;
        }
    }
}
