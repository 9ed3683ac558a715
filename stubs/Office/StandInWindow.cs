// Stand-in for Microsoft Office: the plain window that the stand-in Word, Excel and PowerPoint show for
// each open document when their application is visible (its text with mono's "\n" line ends). All windows
// live on the UI thread of the calling program's first open form, else on the calling thread.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.StandIn
{
    /// <summary>
    /// One document window: the document's text and a row of buttons (Save, Print, Quit and the command-bar buttons).
    /// </summary>
    internal class StandInWindow : Form
    {
        private static Control marshal;

        private TextBox textBox;
        private FlowLayoutPanel buttons;
        private bool settingText;

        /// <summary>
        /// Raised on the window thread when the person edits the text.
        /// </summary>
        public event EventHandler TextEdited;

        private StandInWindow(string title, string text, bool editable)
        {
            Text = title;
            Width = 800;
            Height = 600;
            textBox = new TextBox();
            textBox.Multiline = true;
            textBox.ScrollBars = ScrollBars.Both;
            textBox.WordWrap = false;
            textBox.ReadOnly = !editable;
            textBox.Dock = DockStyle.Fill;
            textBox.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 10f);
            SetText(text, 0);
            textBox.TextChanged += delegate
            {
                if (!settingText && TextEdited != null)
                {
                    TextEdited(this, EventArgs.Empty);
                }
            };
            buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Top;
            buttons.AutoSize = true;
            Controls.Add(textBox);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Runs an action on the window thread: the thread of the calling program's first open form, as
        /// mono's X11 forms are not reliable with two UI threads; without one, the calling thread.
        /// </summary>
        private static void Run(MethodInvoker action)
        {
            Control target;
            lock (typeof(StandInWindow))
            {
                if (marshal == null || marshal.IsDisposed)
                {
                    marshal = null;
                    foreach (Form form in Application.OpenForms)
                    {
                        if (!(form is StandInWindow) && form.IsHandleCreated)
                        {
                            marshal = form;
                            break;
                        }
                    }
                }
                target = marshal;
            }
            if (target != null && target.InvokeRequired)
            {
                target.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Creates and shows a window on the window thread.
        /// </summary>
        public static StandInWindow Open(string title, string text, bool editable)
        {
            StandInWindow window = null;
            Run(delegate
            {
                window = new StandInWindow(title, text, editable);
                window.Show();
                window.textBox.Select(0, 0);
            });
            return window;
        }

        /// <summary>
        /// A window for a file kept as it is (spreadsheet, presentation), with Save and Quit.
        /// </summary>
        public static StandInWindow OpenFile(string path, int length, MethodInvoker save, MethodInvoker quit, MethodInvoker closed)
        {
            StandInWindow window = Open(System.IO.Path.GetFileName(path), path + "\n\n" + length + " bytes, kept as they are.", false);
            window.FormClosed += delegate { closed(); };
            List<KeyValuePair<string, MethodInvoker>> list = new List<KeyValuePair<string, MethodInvoker>>();
            list.Add(new KeyValuePair<string, MethodInvoker>("Save", save));
            list.Add(new KeyValuePair<string, MethodInvoker>("Quit", quit));
            window.SetButtons(list);
            return window;
        }

        /// <summary>
        /// Runs an action on this window's thread (nothing once the window is closed).
        /// </summary>
        private void OnThread(MethodInvoker action)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// The text shown.
        /// </summary>
        public string GetText()
        {
            string text = null;
            OnThread(delegate { text = textBox.Text; });
            return text;
        }

        /// <summary>
        /// Shows a text, the caret at a position in it.
        /// </summary>
        public void SetText(string text, int caret)
        {
            MethodInvoker set = delegate
            {
                settingText = true;
                textBox.Text = text;
                textBox.Select(Math.Min(caret, text.Length), 0);
                settingText = false;
            };
            if (textBox.IsHandleCreated)
            {
                OnThread(set);
            }
            else
            {
                set();
            }
        }

        /// <summary>
        /// The caret position and selection length.
        /// </summary>
        public void GetSelection(out int start, out int length)
        {
            int s = 0, l = 0;
            OnThread(delegate
            {
                s = textBox.SelectionStart;
                l = textBox.SelectionLength;
            });
            start = s;
            length = l;
        }

        /// <summary>
        /// Replaces the row of buttons.
        /// </summary>
        public void SetButtons(IList<KeyValuePair<string, MethodInvoker>> list)
        {
            OnThread(delegate
            {
                buttons.Controls.Clear();
                foreach (KeyValuePair<string, MethodInvoker> pair in list)
                {
                    Button button = new Button();
                    button.Text = pair.Key.Replace("&", string.Empty);
                    button.AutoSize = true;
                    MethodInvoker click = pair.Value;
                    button.Click += delegate
                    {
                        click();
                        if (!IsDisposed)
                        {
                            textBox.Focus();
                        }
                    };
                    buttons.Controls.Add(button);
                }
            });
        }

        /// <summary>
        /// Sets the title.
        /// </summary>
        public void SetTitle(string title)
        {
            OnThread(delegate { Text = title; });
        }

        /// <summary>
        /// Brings the window to the front.
        /// </summary>
        public void BringUp()
        {
            OnThread(delegate { Activate(); });
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public void CloseWindow()
        {
            OnThread(delegate { Close(); });
        }

        /// <summary>
        /// The window handle.
        /// </summary>
        public int WindowHandle
        {
            get
            {
                int handle = 0;
                OnThread(delegate { handle = Handle.ToInt32(); });
                return handle;
            }
        }
    }
}
