// Stands in for the phone's system starting the app: on the main thread it creates MainActivity with
// an Intent (extras from the arguments, e.g. title=... message=... for a notification the person
// tapped), has it created (OnCreate), and runs the main thread's queue until stopped (Ctrl+C).
using System;
using Android.App;
using Android.Content;
using Android.OS;
using GalvaFen.Droid;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Looper.PrepareMainLooper();

            var intent = new Intent(Application.Context, typeof(MainActivity));
            foreach (var arg in args)
            {
                var equals = arg.IndexOf('=');
                if (equals > 0)
                    intent.PutExtra(arg.Substring(0, equals), arg.Substring(equals + 1));
            }
            var activity = new MainActivity { Intent = intent };
            new Handler(Looper.MainLooper).Post(() => new Instrumentation().CallActivityOnCreate(activity, null));

            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Looper.MainLooper.Quit();
            };
            Looper.Loop();
        }
    }
}
