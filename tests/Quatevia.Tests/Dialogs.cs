using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Quatevia.Tests
{
    /// <summary>
    /// Answers the modal windows that a step opens, as a user would: a timer on the window's
    /// thread finds each new modal window, records its title and text, and closes it with the
    /// given answer.
    /// </summary>
    internal static class Dialogs
    {
        public static List<string> Answer(Action step, DialogResult answer = DialogResult.OK)
        {
            List<string> texts = new List<string>();
            HashSet<Form> before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !before.Contains(f)).ToList())
                    {
                        // Mono draws a message box's text itself, from this field.
                        FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        texts.Add(form.Text + "|" + (message != null ? message.GetValue(form) : string.Join("|", form.Controls.Cast<Control>().Select(c => c.Text))));
                        form.DialogResult = answer;
                    }
                };
                timer.Start();
                step();
            }
            return texts;
        }
    }
}
