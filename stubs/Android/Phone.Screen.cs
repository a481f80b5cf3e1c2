// Stands in for the phone's screen and the person holding it: one console line for each page shown,
// alert, action sheet, prompt, dialog, notification and log call, a record of them that a caller can
// read, and the answers a caller queued for the alerts, action sheets and prompts to come.
using System;
using System.Collections.Generic;

namespace Phone
{
    /// <summary>
    /// One thing the screen showed (or the log received): Kind is "page", "alert", "action sheet",
    /// "prompt", "dialog", "dialog dismissed", "notification", "log", "permission" or "uri"; Item is
    /// the object shown (the Page, the AlertArguments, the Dialog, the Notification ...).
    /// </summary>
    public sealed class Shown
    {
        internal Shown(string kind, string text, object item)
        {
            Kind = kind;
            Text = text;
            Item = item;
        }

        public string Kind { get; }

        public string Text { get; }

        public object Item { get; }

        public override string ToString() => "[" + Kind + "] " + Text;
    }

    public static class Screen
    {
        static readonly object sync = new object();
        static readonly List<Shown> history = new List<Shown>();
        static readonly Queue<string> answers = new Queue<string>();
        static volatile Xamarin.Forms.Page currentPage;

        /// <summary>
        /// The page the person sees: the innermost current page of the top modal page or of MainPage.
        /// </summary>
        public static Xamarin.Forms.Page CurrentPage
        {
            get => currentPage;
            internal set => currentPage = value;
        }

        /// <summary>
        /// Everything shown so far, oldest first.
        /// </summary>
        public static IReadOnlyList<Shown> History
        {
            get
            {
                lock (sync)
                    return history.ToArray();
            }
        }

        /// <summary>
        /// Queues the button (or the text, for a prompt) that the next alert, action sheet or prompt is
        /// answered with. Without one, an alert is answered with its accept button and an action sheet
        /// or prompt is cancelled.
        /// </summary>
        public static void Answer(string answer)
        {
            lock (sync)
                answers.Enqueue(answer);
        }

        /// <summary>
        /// Forgets what was shown and the answers not yet used, as a phone that starts afresh.
        /// </summary>
        public static void Clear()
        {
            lock (sync)
            {
                history.Clear();
                answers.Clear();
            }
            currentPage = null;
        }

        internal static void Show(string kind, string text, object item = null)
        {
            var shown = new Shown(kind, text, item);
            lock (sync)
                history.Add(shown);
            Console.WriteLine(shown);
        }

        internal static bool TakeAnswer(out string answer)
        {
            lock (sync)
            {
                if (answers.Count > 0)
                {
                    answer = answers.Dequeue();
                    return true;
                }
            }
            answer = null;
            return false;
        }
    }
}
