// Stand-in for Microsoft Office: the plain window that the stand-in Word, Excel and PowerPoint show for
// each open document when their application is visible. All windows live on one thread of their own,
// which keeps the process alive (as the real Office programs outlive their caller) until the last one closes.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.Office.StandIn
{
    /// <summary>
    /// One document window: the document's text and a row of buttons (Save, Print, Quit and the command-bar buttons).
    /// </summary>
    internal class StandInWindow : Form
    {
        private static Thread uiThread;
        private static Control marshal;
        private static int openWindows;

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
            SetText(text);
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
        /// Runs an action on the window thread, starting that thread first if needed.
        /// </summary>
        public static void Run(MethodInvoker action)
        {
            lock (typeof(StandInWindow))
            {
                if (uiThread == null)
                {
                    ManualResetEvent ready = new ManualResetEvent(false);
                    uiThread = new Thread(delegate()
                    {
                        marshal = new Control();
                        marshal.CreateControl();
                        IntPtr handle = marshal.Handle;
                        ready.Set();
                        Application.Run();
                    });
                    uiThread.SetApartmentState(ApartmentState.STA);
                    uiThread.Name = "Office stand-in windows";
                    uiThread.Start();
                    ready.WaitOne();
                }
            }
            if (marshal.InvokeRequired)
            {
                marshal.Invoke(action);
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
                openWindows++;
                window.FormClosed += delegate
                {
                    if (--openWindows == 0)
                    {
                        Application.ExitThread();
                        uiThread = null;
                    }
                };
                window.Show();
                window.textBox.Select(0, 0);
            });
            return window;
        }

        /// <summary>
        /// The text shown, with "\n" line ends.
        /// </summary>
        public string GetText()
        {
            string text = null;
            Run(delegate { text = textBox.Text.Replace("\r\n", "\n"); });
            return text;
        }

        /// <summary>
        /// Shows a text given with "\n" line ends.
        /// </summary>
        public void SetText(string text)
        {
            MethodInvoker set = delegate
            {
                settingText = true;
                textBox.Text = text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                settingText = false;
            };
            if (textBox.IsHandleCreated)
            {
                Run(set);
            }
            else
            {
                set();
            }
        }

        /// <summary>
        /// The caret position and selection length, counted in the "\n" text.
        /// </summary>
        public void GetSelection(out int start, out int length)
        {
            int s = 0, l = 0;
            Run(delegate
            {
                int newLine = Environment.NewLine.Length - 1;
                string text = textBox.Text;
                s = textBox.SelectionStart;
                l = textBox.SelectionLength;
                if (newLine > 0)
                {
                    int before = CountNewLines(text, 0, s);
                    l -= CountNewLines(text, s, s + l) * newLine;
                    s -= before * newLine;
                }
            });
            start = s;
            length = l;
        }

        private static int CountNewLines(string text, int from, int to)
        {
            int count = 0;
            for (int i = from; i < to && i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Replaces the row of buttons.
        /// </summary>
        public void SetButtons(IList<KeyValuePair<string, MethodInvoker>> list)
        {
            Run(delegate
            {
                buttons.Controls.Clear();
                foreach (KeyValuePair<string, MethodInvoker> pair in list)
                {
                    Button button = new Button();
                    button.Text = pair.Key.Replace("&", string.Empty);
                    button.AutoSize = true;
                    MethodInvoker click = pair.Value;
                    button.Click += delegate { click(); };
                    buttons.Controls.Add(button);
                }
            });
        }

        /// <summary>
        /// Sets the title.
        /// </summary>
        public void SetTitle(string title)
        {
            Run(delegate { Text = title; });
        }

        /// <summary>
        /// Brings the window to the front.
        /// </summary>
        public void BringUp()
        {
            Run(delegate { Activate(); });
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public void CloseWindow()
        {
            Run(delegate { Close(); });
        }

        /// <summary>
        /// The window handle.
        /// </summary>
        public int WindowHandle
        {
            get
            {
                int handle = 0;
                Run(delegate { handle = Handle.ToInt32(); });
                return handle;
            }
        }
    }
}
