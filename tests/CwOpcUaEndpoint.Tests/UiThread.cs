using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// One thread with a Windows Forms message loop for the forms under test. Every modal dialog that
    /// opens on it (message boxes, the URL prompt) is recorded and answered by Answer.
    /// </summary>
    public sealed class UiThread
    {
        public static readonly UiThread Instance = new UiThread();

        Control marshal;
        readonly List<string> messages = new List<string>();

        /// <summary>
        /// Decides how an open modal dialog is closed; null leaves it open. A message box left to the default is answered Yes.
        /// </summary>
        public Func<Form, DialogResult?> Answer;

        UiThread()
        {
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                var watch = new System.Windows.Forms.Timer { Interval = 50 };
                watch.Tick += (s, e) => CloseDialogs();
                watch.Start();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
        }

        public T Run<T>(Func<T> f)
        {
            return (T)marshal.Invoke(f);
        }

        public void Run(Action a)
        {
            marshal.Invoke(a);
        }

        /// <summary>
        /// Returns and forgets the texts of the message boxes shown so far, as "caption: text".
        /// </summary>
        public List<string> TakeMessages()
        {
            lock (messages)
            {
                var r = messages.ToList();
                messages.Clear();
                return r;
            }
        }

        /// <summary>
        /// Waits until the condition, evaluated on the UI thread, holds; false after the timeout.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if (Run(condition))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        void CloseDialogs()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                DialogResult? answer = Answer != null ? Answer(f) : null;
                if (answer == null && f.GetType().FullName.EndsWith("MessageBoxForm"))
                    answer = DialogResult.Yes;
                if (answer == null)
                    continue;
                var text = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                lock (messages)
                    messages.Add(f.Text + ": " + (text != null ? text.GetValue(f) : ""));
                f.DialogResult = answer.Value;
            }
        }
    }
}
