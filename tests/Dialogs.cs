using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CDView.Tests
{
    // Modal dialogs (MessageBox, PrintDialog) block the test: a timer answers each one that opens.
    static class Dialogs
    {
        // Runs act, answering every dialog with answer; returns each dialog's text (a MessageBox's message, else its title).
        public static List<string> Answer(Action act, Func<Form, IButtonControl> answer)
        {
            var seen = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    seen.Add(text != null ? (string)text.GetValue(f) : f.Text);
                    answer(f).PerformClick();
                }
            };
            timer.Start();
            try { act(); } finally { timer.Dispose(); }
            return seen;
        }

        public static List<string> Ok(Action act) => Answer(act, f => f.AcceptButton);
    }
}
