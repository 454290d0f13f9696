/*
 * Runs a delegate on the thread that owns a control or other ISynchronizeInvoke target, or
 * directly when already on that thread. The value-returning SafeInvoke and both InvokeIfRequired
 * versions wait for the call to finish; the Action SafeInvoke only queues it and returns at once.
 */
namespace NorsaVex.CMM.ControlPanel
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Forms;

    public static class InvokeExtensions
    {

        public static TResult SafeInvoke<T, TResult>(this T isi, Func<T, TResult> call) where T : ISynchronizeInvoke
        {
            if (isi.InvokeRequired)
            {
                // BeginInvoke followed at once by EndInvoke blocks until the call has run, passing
                // isi as its one argument and returning its result.
                var result = isi.BeginInvoke(call, new object[] { isi });
                return (TResult)isi.EndInvoke(result);
            }
            return call(isi);
        }

        public static void SafeInvoke<T>(this T isi, Action<T> call) where T : ISynchronizeInvoke
        {
            if (isi.InvokeRequired)
            {
                isi.BeginInvoke(call, new object[] { isi });
            }
            else
            {
                call(isi);
            }
        }


        public static void InvokeIfRequired(this ISynchronizeInvoke control, Action<ISynchronizeInvoke> action)
        {
            if (control.InvokeRequired) {
                control.Invoke(new Action(() => action(control)), null);
            }
            else {
                action(control);
            }
        }
    }

    public static class ExtensionMethods
    {
        public static void InvokeIfRequired(this UserControl obj, MethodInvoker action)
        {
            if (obj.InvokeRequired)
            {
                var args = new object[0];
                obj.Invoke(action, args);
            }
            else
            {
                action();
            }
        }
    }

}
