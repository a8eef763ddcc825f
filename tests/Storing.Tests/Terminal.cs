/*
 * Drives a StoringForm in-process for tests. The constructor starts a Server at the configured URL
 * and a 10 ms timer, then shows the form. Helpers type, press keys, scan and pick list rows,
 * pumping the message loop after each so the form's handlers run. On each tick the timer takes an
 * open message box, records its text in Boxes and closes it with Answer. Task and Line look up the
 * server's data so results can be checked, and Dispose closes the form, then stops the timer and
 * the server.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using KTCommon.v1.Models.Storing;
using StoringServer;

namespace Storing.Tests
{
    /// <summary>
    /// A worker at the terminal: the server replacement with fresh data, and the form built and
    /// shown as Program does. Message boxes are answered with Answer as they open, their texts kept.
    /// </summary>
    public sealed class Terminal : IDisposable
    {
        public readonly Server Server = new Server(ConfigurationManager.AppSettings["ServerUrl"]);

        public readonly List<string> Boxes = new List<string>();

        public DialogResult Answer = DialogResult.OK;

        public StoringForm Form;

        private readonly Timer timer = new Timer();

        /// <summary>
        /// The box last recorded. Ticks skip it until it closes, so it is not added to Boxes twice.
        /// </summary>
        private Form answered;

        public Terminal()
        {
            this.Server.Start();
            // A WinForms timer ticks on the UI thread, and it also ticks inside a message box's
            // modal loop. This is how boxes get answered while form code waits on them.
            this.timer.Interval = 10;
            this.timer.Tick += this.AnswerBox;
            this.timer.Start();
            this.Form = new StoringForm();
            this.Form.Show();
            Application.DoEvents();
        }

        public T Find<T>(string name) where T : Control
        {
            // The search includes nested controls. Single throws if no control, or more than one,
            // has the name.
            return (T)this.Form.Controls.Find(name, true).Single();
        }

        public string Text(string name)
        {
            return this.Find<Control>(name).Text;
        }

        public void Type(string name, string text)
        {
            Control control = this.Find<Control>(name);
            // Focus is given, and its events pumped, before the text is set.
            control.Focus();
            Application.DoEvents();
            control.Text = text;
        }

        public void Press(string name, Keys key)
        {
            Control control = name == null ? this.Form : this.Find<Control>(name);
            // OnKeyDown is protected, so it is invoked by reflection to raise KeyDown. A null name
            // sends the key to the form itself.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new KeyEventArgs(key) });
            Application.DoEvents();
        }

        public void Enter(string name, string text)
        {
            this.Type(name, text);
            this.Press(name, Keys.Return);
        }

        /// <summary>
        /// Selects a row of the open list and presses Enter on it.
        /// </summary>
        public void Pick(int row)
        {
            this.Find<ListView>("listView").Items[row].Selected = true;
            this.Press("listView", Keys.Return);
        }

        public List<ListViewItem> Rows()
        {
            return this.Find<ListView>("listView").Items.Cast<ListViewItem>().ToList();
        }

        /// <summary>
        /// A scan, as the scanner hands it to the form.
        /// </summary>
        public void Scan(string barcode)
        {
            // Calls the form's private scanner handler directly, with the barcode as its only
            // argument.
            typeof(StoringForm).GetMethod("scanner_OnScanCode", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(this.Form, new object[] { barcode });
            Application.DoEvents();
        }

        public StoredTask Task(string id)
        {
            // Throws unless exactly one task has the id.
            return this.Server.Data.Tasks.Single(t => t.ID == id);
        }

        public StoringOffering Line(string id)
        {
            return this.Server.Data.Tasks.SelectMany(t => t.Offerings).Single(l => l.ID == id);
        }

        /// <summary>
        /// The worker closes the program and starts it again.
        /// </summary>
        public void Restart()
        {
            // Any box that opens while the form closes is answered Yes. Later boxes get OK again.
            this.Answer = DialogResult.Yes;
            this.Form.Close();
            this.Answer = DialogResult.OK;
            this.Form = new StoringForm();
            this.Form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            this.Answer = DialogResult.Yes;
            // Restart or the test may already have disposed the form.
            if (!this.Form.IsDisposed)
            {
                this.Form.Close();
            }
            this.timer.Dispose();
            this.Server.Stop();
        }

        private void AnswerBox(object sender, EventArgs e)
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box == null || box == this.answered)
            {
                return;
            }
            this.answered = box;
            // The message is read from the box's private field. An entry is "caption: text", or
            // only the text when the caption is empty.
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            this.Boxes.Add(string.IsNullOrEmpty(box.Text) ? text : box.Text + ": " + text);
            box.DialogResult = this.Answer;
        }
    }
}
