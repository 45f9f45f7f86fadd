/*
 * Runs a Windows Forms window on its own STA thread so a test can drive it, and answers the modal
 * dialogs the window opens. A 200 ms timer on that thread looks through the open forms. Each new
 * visible modal dialog is recorded in Dialogs and closed with the result from Answer. The main
 * form and every dialog already answered are kept in _main, so no form is answered twice. An
 * exception thrown on the UI thread is passed back to the caller once the thread ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Sylelin.Networking.Gateway.Configurator.Tests
{
    /// <summary>
    /// Runs a window of the tool on its own UI thread and answers the dialogs it opens: every dialog is recorded
    /// ("Type: text") and closed with the answer that Answer picks (OK by default).
    /// </summary>
    public sealed class Ui
    {
        public readonly List<string> Dialogs = new List<string>();
        public Func<Form, DialogResult> Answer = f => DialogResult.OK;
        /// <summary>
        /// Only grows: a dialog is added on its first answer and stays, so a later tick skips it.
        /// </summary>
        private readonly HashSet<Form> _main = new HashSet<Form>();

        public static T Get<T>(object target, string field)
        {
            // Only instance non-public fields are found; any other name makes GetField return null
            // and this line throw NullReferenceException.
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>Calls a private event handler of the window, as a click on its control does.</summary>
        public static void Click(object target, string handler)
        {
            // Passes a null sender and EventArgs.Empty to fit the usual (object, EventArgs)
            // handler signature.
            Call(target, handler, null, EventArgs.Empty);
        }

        /// <summary>Opens the configuration window (it reads the service's configuration), runs body, closes it.</summary>
        public static Ui Run(Action<NimConfigurationControl, Ui> body)
        {
            return Run(ui => new NimConfigurationControl(), body);
        }

        public static Ui Run<T>(Func<Ui, T> create, Action<T, Ui> body) where T : Form
        {
            var ui = new Ui();
            Exception error = null;
            var thread = new Thread(() =>
            {
                // This timer ticks on this thread, only while messages are pumped, for example
                // inside a ShowDialog loop or DoEvents.
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) => ui.AnswerDialogs();
                timer.Start();
                try
                {
                    T form = create(ui);
                    ui._main.Add(form);
                    form.Show();
                    // Lets the shown form handle its pending messages before body starts.
                    Application.DoEvents();
                    body(form, ui);
                    if (!form.IsDisposed)
                    {
                        form.Close();
                        form.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Call goes through MethodInfo.Invoke, which wraps the handler's exception, so
                    // this unwraps it to report the real error.
                    error = ex is TargetInvocationException ? ex.InnerException : ex;
                }
                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(TimeSpan.FromMinutes(3)))
                throw new TimeoutException("The window did not finish.");
            if (error != null)
                throw new Exception("UI thread: " + error.Message, error);
            return ui;
        }

        private void AnswerDialogs()
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
            {
                if (_main.Contains(dialog) || dialog is ProgressShowUp || !dialog.Visible || !dialog.Modal || !_main.Add(dialog))
                    continue;
                var text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                Dialogs.Add(dialog.GetType().Name + ": " + (text != null ? text.GetValue(dialog) : dialog.Text));
                // Setting DialogResult on a modal form closes it, and its ShowDialog call returns
                // this value.
                dialog.DialogResult = Answer(dialog);
            }
        }
    }
}
