// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Environment). There is no
// on-screen keyboard user: the text dialog finishes cancelled. A browser action prints its address.
using System;

namespace Sce.PlayStation.Core.Environment
{
    public static class SystemEvents
    {
        public static void CheckEvents() { }
    }

    public enum CommonDialogState { None, Finished }
    public enum CommonDialogResult { OK, Canceled }

    public class TextInputDialog : IDisposable
    {
        public string Text { get; set; }
        public CommonDialogState State { get; private set; }
        public CommonDialogResult Result { get; private set; }

        /// <summary>
        /// Nobody can type here, so the dialog finishes at once, cancelled; Text stays as set.
        /// </summary>
        public void Open()
        {
            Result = CommonDialogResult.Canceled;
            State = CommonDialogState.Finished;
        }

        public void Dispose() { }
    }

    public static class Shell
    {
        public struct Action
        {
            string url;

            public static Action BrowserAction(string url)
            {
                return new Action { url = url };
            }

            internal string Url { get { return url; } }
        }

        /// <summary>
        /// No browser here: the address of a browser action goes to standard output.
        /// </summary>
        public static void Execute(ref Action action)
        {
            if (action.Url != null)
                Console.WriteLine(action.Url);
        }
    }
}
