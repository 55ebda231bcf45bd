using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DriverDownload.Tests
{
    /// <summary>
    /// Hands each modal dialog that a job opens to answer (by default: close it). A WinForms timer
    /// ticks inside the dialogs' modal loops on the test's own thread.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        private readonly Timer timer = new Timer();
        public readonly List<Form> Opened = new List<Form>();

        public Dialogs(Action<Form> answer)
        {
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.Modal && !Opened.Contains(form))
                    {
                        Opened.Add(form);
                        answer(form);
                    }
                }
            };
            timer.Start();
        }

        public Dialogs() : this(form => form.Close())
        {
        }

        /// <summary>The text of a message box (Mono keeps it in msgbox_text), else the dialog's title.</summary>
        public static string Text(Form form)
        {
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text != null ? (string)text.GetValue(form) : form.Text;
        }

        /// <summary>Clicks a control whose click has no PerformClick, such as a label.</summary>
        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
