/*
 * Hosts one docked TextConsole in a sizable tool window and exposes it through
 * IBufferedTextConsole and ITextConsole by forwarding members to that control. The designer setup
 * starts the console non-interactive, with its controls hidden and a 65535-character limit. Only
 * AppendText handles cross-thread calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace AldeVex.Tools
{
	public class TextConsoleForm : System.Windows.Forms.Form, IBufferedTextConsole, ITextConsole
	{
		private AldeVex.Tools.TextConsole textConsole1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TextConsoleForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textConsole1 = new AldeVex.Tools.TextConsole();
			this.SuspendLayout();
			// 
			// textConsole1
			// 
			this.textConsole1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textConsole1.Interactive = false;
			this.textConsole1.Location = new System.Drawing.Point(0, 0);
			this.textConsole1.MaxChars = 65535;
			this.textConsole1.Name = "textConsole1";
			this.textConsole1.ShowControls = false;
			this.textConsole1.Size = new System.Drawing.Size(392, 342);
			this.textConsole1.TabIndex = 0;
			this.textConsole1.TextBackColor = System.Drawing.SystemColors.Window;
			this.textConsole1.TextForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// TextConsoleForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(392, 342);
			this.Controls.Add(this.textConsole1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.KeyPreview = true;
			this.Name = "TextConsoleForm";
			this.Text = "Console";
			this.ResumeLayout(false);

		}
		#endregion

		public bool ShowControls 
		{
			get 
			{
				return textConsole1.ShowControls;
			}
			set 
			{
				textConsole1.ShowControls = value;
			}
		}

		public int MaxChars 
		{
			get 
			{
				return textConsole1.MaxChars;
			}
			set 
			{
				textConsole1.MaxChars = value;
			}
		}

		public void SaveText(string filename)
		{
			textConsole1.SaveText(filename);
		}

		#region IBufferedTextConsole Members

		/// <summary>
		/// Explicit implementation, so this stream overload is reachable only through an
		/// IBufferedTextConsole reference.
		/// </summary>
		void AldeVex.Tools.IBufferedTextConsole.SaveText(System.IO.Stream stream)
		{
			textConsole1.SaveText(stream);
		}

		#endregion
	
		#region ITextConsole Members

		public bool Interactive
		{
			get
			{
				return textConsole1.Interactive;
			}
			set
			{
				textConsole1.Interactive = value;
			}
		}

		public delegate void AppendTextHandler(string text);

		public void AppendText(string text)
		{
			// Off the UI thread, the method re-enters itself through Invoke, which blocks until
			// the UI thread appends; the return stops the text being written twice.
			if (InvokeRequired)
			{
				AppendTextHandler method = new AppendTextHandler(AppendText);
				Invoke(method, new object[] {text});
				return;
			}
			textConsole1.AppendText(text);
		}

		public void Clear()
		{
			textConsole1.Clear();
		}

		#endregion

		/// <summary>
		/// Hands callers the hosted control itself, so they can bypass these forwarding members.
		/// </summary>
		public TextConsole TextConsole
		{
			get
			{
				return textConsole1;
			}
		}
	}
}
