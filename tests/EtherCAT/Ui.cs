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
    /// the message boxes a command shows.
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

        /// <summary>Runs action and answers every message box it opens with Yes; returns their texts.</summary>
        public static List<string> Answer(Action action)
        {
            var shown = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.DialogResult = DialogResult.Yes;
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return shown;
        }

        public static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static object Call(Type type, object owner, string method, params object[] args) =>
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(owner, args);
    }
}
