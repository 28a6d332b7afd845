/*
 * Tests the log4net appenders that show events in Windows Forms windows, and the TextConsole
 * control and form behind them. Forms that an appender opens on its own thread are found through
 * Application.OpenForms by a unique caption, and their controls are read with Invoke on the thread
 * that owns them. Each appender test resets the logging configuration in a finally block, because
 * closing the appender is what closes its window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AldeVex.Tools;
using log4net;
using Xunit;

namespace Foundation.Tests
{
    // Windows Forms under Mono; the suite runs under Xvfb.
    public class ScreenTests
    {
        /// <summary>
        /// Depth-first search that checks each child before the child's descendants, returns the
        /// first control of type T, and returns null when there is none.
        /// </summary>
        static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// The pattern produces level and message with no line break, so two events render as "INFO
        /// firstWARN second".
        /// </summary>
        const string Layout = "<layout type='log4net.Layout.PatternLayout'><conversionPattern value='%level %message'/></layout>";

        [Fact]
        public void TextConsoleAppenderShowsTheFirstEventLoggedAndClosesOnTheFormThread()
        {
            // A unique caption lets the test pick out this appender's form among all open forms.
            string caption = "Console " + Guid.NewGuid();
            try
            {
                LoggingTests.ConfigureLog4Net("<appender name='T' type='AldeVex.Logging.TextConsoleAppender, Foundation'><Caption value='"
                    + caption + "'/>" + Layout + "</appender>", "T");
                LogManager.GetLogger("x").Info("first");
                LogManager.GetLogger("x").Warn("second");

                string text = null;
                Stopwatch watch = Stopwatch.StartNew();
                // Polls for up to 5 seconds until the form exists, has a handle and shows the
                // second event.
                while (watch.ElapsedMilliseconds < 5000 && (text == null || !text.Contains("second")))
                {
                    Thread.Sleep(50);
                    TextConsoleForm form = Application.OpenForms.OfType<TextConsoleForm>().FirstOrDefault(f => f.Text == caption);
                    // Invoke needs a created handle, so a form that is still being built is
                    // skipped until the next poll.
                    if (form != null && form.IsHandleCreated)
                        text = (string)form.Invoke(new Func<string>(() => Find<RichTextBox>(form).Text));
                }
                Assert.Equal("INFO firstWARN second", text);
            }
            finally
            {
                // Closes the appender, and with it the form on its own thread.
                LogManager.GetRepository().ResetConfiguration();
            }
            // Resetting the configuration must have closed the form by the time ResetConfiguration
            // returns.
            Assert.DoesNotContain(Application.OpenForms.OfType<Form>(), f => f.Text == caption);

            // A form closed from another thread is still painted by the next message loop, and
            // Mono reports an X11 error on the console.
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            // Captures console output while a later message loop runs, to catch the error text.
            Console.SetOut(output);
            using (Form next = new Form())
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 })
            {
                // The timer closes the dialog after 500 ms, so ShowDialog returns and the test
                // goes on.
                timer.Tick += delegate { timer.Stop(); next.Close(); };
                timer.Start();
                next.ShowDialog();
            }
            Console.SetOut(stdout);
            Assert.DoesNotContain("X11 Error", output.ToString());
        }

        [Fact]
        public void MessageBoxAppenderShowsTheEventInABox()
        {
            string caption = "Failure " + Guid.NewGuid();
            string seen = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            // The timer ticks inside the modal loop of the box, finds it by caption, reads its
            // text and closes it, which lets Error return.
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == caption);
                if (box != null)
                {
                    timer.Stop();
                    // The text that Mono's box shows.
                    seen = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                }
            };
            try
            {
                LoggingTests.ConfigureLog4Net("<appender name='B' type='AldeVex.Logging.MessageBoxAppender, Foundation'><Caption value='"
                    + caption + "'/>" + Layout + "</appender>", "B");
                timer.Start();
                // Blocks in the box's modal loop, where the timer closes it.
                LogManager.GetLogger("x").Error("disk full");
                // The text is set by the time Error returns, because the box stayed open until the
                // timer closed it.
                Assert.Equal("ERROR disk full", seen);
            }
            finally
            {
                timer.Dispose();
                LogManager.GetRepository().ResetConfiguration();
            }
        }

        [Fact]
        public void TextConsoleTrimsOldestTextClearsSavesAndWraps()
        {
            string file = Path.GetTempPath() + Guid.NewGuid() + ".txt";
            using (TextConsole console = new TextConsole())
            {
                RichTextBox box = Find<RichTextBox>(console);
                // With a limit of 50, trimming applies only beyond half of that.
                console.MaxChars = 50;
                // Longer than half of MaxChars on an empty box: nothing to trim yet.
                console.AppendText("0123456789012345678901234567890");
                Assert.Equal(31, box.TextLength);

                // Ten lines of six characters make 60, more than the new limit of 40, so the
                // oldest lines are trimmed while the newest remain.
                console.MaxChars = 40;
                console.Clear();
                Assert.Equal(0, box.TextLength);
                for (int i = 0; i < 10; i++)
                    console.AppendText("line" + i + "\n");
                Assert.True(box.TextLength < 40);
                Assert.EndsWith("line8\nline9\n", box.Text);
                Assert.DoesNotContain("line0", box.Text);
                // The second status bar panel shows the current length over MaxChars.
                Assert.Equal("Buffer size: " + box.TextLength + "/40", Find<StatusBar>(console).Panels[1].Text);

                try
                {
                    console.SaveText(file);
                    Assert.Equal(box.Text, File.ReadAllText(file));
                }
                finally
                {
                    File.Delete(file);
                }
                MemoryStream stream = new MemoryStream();
                // The stream overload writes UTF-8, matching the text in the box.
                console.SaveText(stream);
                Assert.Equal(box.Text, System.Text.Encoding.UTF8.GetString(stream.ToArray()));

                // The menu text includes the ampersand that marks the access key.
                MenuItem wrap = box.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "&Word wrap");
                Assert.Equal(box.WordWrap, wrap.Checked);
                // Wrapping starts off; one click turns it on and ticks the item.
                wrap.PerformClick();
                Assert.True(box.WordWrap);
                Assert.True(wrap.Checked);

                // Making the console interactive clears ReadOnly on the text box.
                console.Interactive = true;
                Assert.False(box.ReadOnly);
            }
        }

        [Fact]
        public void TextConsoleFormAppendTextFromAnotherThreadRunsOnTheFormThread()
        {
            using (TextConsoleForm form = new TextConsoleForm())
            {
                RichTextBox box = Find<RichTextBox>(form);
                // The log console starts read-only.
                Assert.False(form.Interactive);
                Assert.True(box.ReadOnly);
                int formThread = Thread.CurrentThread.ManagedThreadId, appendThread = 0;
                bool controls = false;
                string text = null;
                // Records which thread actually changed the box's text.
                box.TextChanged += delegate { appendThread = Thread.CurrentThread.ManagedThreadId; };
                form.Shown += delegate
                {
                    // Showing the controls makes the LinkLabel visible. This is set after Shown,
                    // when the form is already on screen.
                    form.ShowControls = true;
                    controls = Find<LinkLabel>(form).Visible;
                    new Thread(() =>
                    {
                        // Called from a worker thread; the assertion at the end expects the text
                        // change to happen on the form's thread.
                        form.AppendText("from worker");
                        form.Invoke(new MethodInvoker(() => { text = box.Text; form.Close(); }));
                    }).Start();
                };
                // The guard closes the form after 5 seconds, so Application.Run cannot hang if the
                // worker never closes it.
                System.Windows.Forms.Timer guard = new System.Windows.Forms.Timer();
                guard.Interval = 5000;
                guard.Tick += delegate { form.Close(); };
                guard.Start();
                // Runs the message loop on the test thread, which makes that thread the form's
                // thread.
                Application.Run(form);
                guard.Dispose();

                Assert.True(controls);
                Assert.Equal("from worker", text);
                Assert.Equal(formThread, appendThread);
            }
        }
    }
}
