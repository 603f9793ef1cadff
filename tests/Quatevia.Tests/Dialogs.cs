using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Quatevia.Tests
{
    /// <summary>
    /// Answers the modal windows that a step opens, as a user would: a timer on the window's
    /// thread finds each new modal window and records its title and text. A window that the
    /// test's handler takes (it returns true) is left to the handler; any other is closed with
    /// the given answer.
    /// </summary>
    internal static class Dialogs
    {
        public static List<string> Answer(Action step, DialogResult answer = DialogResult.OK, Func<Form, bool> handler = null)
        {
            List<string> texts = new List<string>();
            HashSet<Form> seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !seen.Contains(f)).ToList())
                    {
                        seen.Add(form);
                        // Mono draws a message box's text itself, from this field.
                        FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        texts.Add(form.Text + "|" + (message != null ? message.GetValue(form) : string.Join("|", form.Controls.Cast<Control>().Select(c => c.Text))));
                        // Posted, so that a window the handler opens in turn is answered by this
                        // timer too.
                        form.BeginInvoke(new Action(() =>
                        {
                            if (handler == null || !handler(form))
                            {
                                form.DialogResult = answer;
                            }
                        }));
                    }
                };
                timer.Start();
                step();
            }
            return texts;
        }

        /// <summary>A private field of a window, such as one of its controls.</summary>
        public static T Field<T>(object window, string name)
        {
            return (T)window.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        /// <summary>Clicks a window's button or menu item, named by its field.</summary>
        public static void Click(object window, string name)
        {
            object item = window.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            if (item is Button bouton) { bouton.PerformClick(); } else { ((ToolStripItem)item).PerformClick(); }
        }
    }
}
