using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NetworkModule;
using Xunit;

namespace Tests.EtherCAT
{
    /// <summary>
    /// Test helpers for the option's forms under Mono: pumping, private members, and answering
    /// the modal windows a command shows.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Lets the loader jobs started from here report back through this thread's window
        /// messages, as on the program's UI thread (Mono installs this context only when a control
        /// is made). Otherwise a job's completion runs at once on a pool thread, and xunit waits
        /// for a job still running when the test returns, then goes on on another thread, where
        /// the completions of later jobs are never pumped (or hangs if a form was made meanwhile).
        /// </summary>
        public static void UiContext() => SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

        /// <summary>
        /// Connects to port under the UI context (the device's first job ends with its
        /// constructor's BeforeReadStatus, which must run after the constructor, as on the
        /// program's UI thread), queues load and waits until loaded holds with the loader idle.
        /// </summary>
        public static DevicePOS Connect(string port, Action<DevicePOS> load, Func<DevicePOS, bool> loaded)
        {
            UiContext();
            try
            {
                Assert.Equal(CONNECT_RESULT.SUCCESS, ManagerDevices.Instance.ConnectVCP(port));
                DevicePOS device = ManagerDevices.Instance.Device;
                load(device);
                Assert.True(WaitFor(() => loaded(device) && !device.DataLoaderMng.IsBusy, 30000));
                return device;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        public static bool WaitFor(Func<bool> done, int ms = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Runs action under the UI context, then lets the loader jobs it started end, and answers
        /// each modal window shown meanwhile: a message box with Yes, a file dialog with file (or
        /// Cancel without one), any other window with fill (or closes it). Returns the message
        /// boxes' texts and the other windows' type names (a file dialog's: OpenFileDialog or
        /// SaveFileDialog) in the order they were shown.
        /// </summary>
        public static List<string> Answer(Action action, string file = null, Action<Form> fill = null)
        {
            UiContext();
            var shown = new List<string>();
            var answered = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form window in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && answered.Add(f)).ToArray())
                {
                    if (window.GetType().Name == "MessageBoxForm")
                    {
                        shown.Add(Get<string>(window, "msgbox_text"));
                        window.DialogResult = DialogResult.Yes;
                        continue;
                    }
                    var dialog = window.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(window) as FileDialog;
                    shown.Add((dialog?.GetType() ?? window.GetType()).Name);
                    if (dialog != null && file != null)
                    {
                        ((ComboBox)DialogField("fileNameComboBox").GetValue(dialog)).Text = file;
                        ((Button)DialogField("openSaveButton").GetValue(dialog)).PerformClick();
                    }
                    else if (dialog == null && fill != null)
                        fill(window);
                    else
                        window.Close();
                }
            };
            timer.Start();
            try
            {
                action();
                WaitFor(() => !DataLoadingManager.Instance.IsBusy);
            }
            finally { timer.Dispose(); }
            return shown;
        }

        static FieldInfo DialogField(string name) => typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

        public static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static object Call(Type type, object owner, string method, params object[] args) =>
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(owner, args);
    }
}
