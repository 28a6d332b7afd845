/*
 * A log4net appender that renders each logging event with its layout and shows it in a modal
 * message box titled by Caption. DisplayMessage is virtual, so subclasses can send the rendered
 * text elsewhere.
 */
using System.Windows.Forms;

using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net.Util;

namespace AldeVex.Logging {
  public class MessageBoxAppender : AppenderSkeleton {
    private string caption = "Error";

    public MessageBoxAppender() {
    }

    public MessageBoxAppender(ILayout layout) {
      this.Layout = layout;
    }

    protected override void Append(LoggingEvent loggingEvent) {
      DisplayMessage(RenderLoggingEvent(loggingEvent), caption);
    }

    protected virtual void DisplayMessage(string msg, string title) {
      // MessageBox.Show blocks the logging thread until the user dismisses the box.
      System.Windows.Forms.MessageBox.Show(msg, title);
    }

    /// <summary>
    /// Because a layout is required, log4net reports an error when this appender is configured
    /// without one.
    /// </summary>
    protected override bool RequiresLayout {
      get { return true; }
    }

    public string Caption {
      get { return this.caption; }
      set { this.caption = value; }
    }
  }
}
