/*
 * Sends rendered log messages to a text console window instead of a message box. The window runs
 * as a modal dialog on its own thread, which starts on the first message or when
 * HideUntilFirstMessage is turned off. Messages pass through an ActiveQueue whose handler appends
 * each one to the form. The property setters configure the form object directly, so configuration
 * can set them before the window is shown. Closing disposes the queue, closes the form on its own
 * thread and waits for that thread to end.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net.Util;

using AldeVex.Tools;
using AldeVex.Util;

namespace AldeVex.Logging {
  public class TextConsoleAppender : MessageBoxAppender {
    private ActiveQueue messages = new ActiveQueue("TextConsoleAppender Messages");
    private bool hideUntilFirstMessage = false;

    private TextConsoleForm form = new TextConsoleForm();
    private Thread formThread;

    public TextConsoleAppender() {
    }

    public void CreateForm() {
      // formThread also serves as the created flag, so calls after the first do nothing.
      if (formThread == null) {
        formThread = new Thread(FormProc);
        formThread.Name = GetType().Name + " - " + Caption;
        // Subscribed before the thread starts: the queue already runs and drops what no handler
        // takes.
        messages.ObjectDequeued += new ActiveQueue.ObjectAvailableHandler(messages_ObjectDequeued);
        formThread.Start();
      }
    }

    public void FormProc() {
      form.Text = this.Caption;
      // ShowDialog blocks this thread until the form closes, which is what OnClose's Join waits
      // for.
      form.ShowDialog();
    }

    protected override void OnClose() {
      try {
        // The queue is disposed first so that no more messages are handed to the form while it
        // closes.
        if (messages != null) {
          messages.Dispose();
          messages = null;
        }
        if (form != null) {
          // The form belongs to its thread: closed, hidden or disposed from another one, Mono
          // waits for it forever or paints a window that is gone.
          MethodInvoker close = delegate { form.Close(); form.Hide(); form.Dispose(); };
          if (form.InvokeRequired)
            form.Invoke(close);
          else
            close();
          form = null;
        }
        // Joined only after the form is closed, since FormProc returns only once ShowDialog does.
        if (formThread != null) {
          formThread.Join();
          formThread = null;
        }
      } finally {
        // Runs in finally so the base close still happens if closing the form or joining the
        // thread throws.
        base.OnClose();
      }
    }

    protected override void DisplayMessage(string msg, string title) {
      CreateForm();
      if (messages != null)
        messages.Enqueue(msg);
    }

    /// <summary>
    /// These properties pass straight through to the form created with the appender, so they can be
    /// set from configuration before the window exists.
    /// </summary>
    public int MaxChars {
      get { return form.MaxChars; }
      set { form.MaxChars = value; }
    }

    public bool ShowControls {
      get { return form.ShowControls; }
      set { form.ShowControls = value; }
    }

    public bool Interactive {
      get { return form.TextConsole.Interactive; }
      set { form.TextConsole.Interactive = value; }
    }

    public bool ShowInTaskbar {
      get { return form.ShowInTaskbar; }
      set { form.ShowInTaskbar = value; }
    }

    public string FormBorderStyle {
      get { return form.FormBorderStyle.ToString(); }
      // Parsed ignoring case, so "fixedsingle" gives FormBorderStyle.FixedSingle; an unknown name
      // throws ArgumentException.
      set { form.FormBorderStyle = (FormBorderStyle) Enum.Parse(typeof(FormBorderStyle), value, true); }
    }

    public string TextColor {
      // A color without a known name reads back as "0".
      get { return form.TextConsole.TextForeColor.ToKnownColor().ToString(); }
      // An unrecognized name yields a color whose components are all zero.
      set { form.TextConsole.TextForeColor = Color.FromName(value); }
    }

    public string TextBackground {
      get { return form.TextConsole.TextBackColor.ToKnownColor().ToString(); }
      set { form.TextConsole.TextBackColor = Color.FromName(value); }
    }

    public bool HideUntilFirstMessage {
      get { return hideUntilFirstMessage; }
      set { 
        hideUntilFirstMessage = value;
        // Turning this off shows the window at once; turning it on only delays creation until the
        // first message, and has no effect once the form thread exists.
        if (!hideUntilFirstMessage)
          CreateForm();
      }
    }

    private void messages_ObjectDequeued(ActiveQueue source, object o) {
      // form is null after OnClose, so a message dequeued during shutdown is dropped.
      if (form != null) {
        form.AppendText((string)o);
      }
    }

  }
}
