/*
 * Shows a modal progress dialog while a caller's ProgressMethod does long work, in one of two
 * modes. In DialogExecute the form runs the method itself when first activated, and
 * ProgressValueArgs updates the bar and label directly. In DialogExecuteThread the dialog runs on
 * its own thread while the method runs on the caller's thread; ProgressValueArgs then posts a
 * custom window message whose LParam is an unmanaged ProgressValueParams block, and WndProc on the
 * dialog thread applies and frees it. Static state (CurrentHandle, cancel, mutex, formReady) links
 * the two sides, so the caller must wait for formReady before posting any updates.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.Runtime.InteropServices;
using ObroVik.AddIns.Common.WinAPI;
using DevExpress.Skins;
using DevExpress.UserSkins;
using System.Threading;

namespace ObroVik.AddIns.Templates
{
#region API

/// <summary>
/// Microsoft Visual Studio for Office - Values Converter delegate
/// </summary>
public delegate void ProgressMethod(ProgressValueArgs e);

/// <summary>
/// Microsoft Visual Studio for Office - Values Converter. 
/// Defines a ProgressMethod progressCommand
/// </summary>
public enum ProgressCommand
{
	cmdNone,
	cmdParamChanged,
	cmdTerminateThread,
}

/// <summary>
/// Microsoft Visual Studio for Office - Values Converter. 
/// Defines the method signature of the ProgressForm.SetProgressValue delegate
/// </summary>
public delegate void SetProgressValue(int pValue, int maxValue);

/// <summary>
/// Microsoft Visual Studio for Office - Values Converter. 
/// Represents the parameter for sending to a progressBarControl through WinMessage
/// </summary>
public struct ProgressValueParams
{
	/// <summary>
	/// ByValTStr with SizeConst 60 gives a fixed inline buffer, so the struct can be copied to
	/// unmanaged memory in one block; longer text is cut to fit.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst=60)] public string Text;
	public int MaxValue;
	public int Position;
}

#endregion
	/// <summary>
	/// Microsoft Visual Studio for Office - Values Converter class
	/// </summary>
	public class ProgressForm : DevExpress.XtraEditors.XtraForm
	{
		/// <summary>
		/// Registered window message id; WndProc matches it, and PostMessage sends it to
		/// CurrentHandle.
		/// </summary>
		internal static CustomAPIMessage MsgProgressCommand = new CustomAPIMessage("WM_VC_PROGRESSCOMMAND");
		/// <summary>
		/// Taken around thread creation and held by the dialog thread for the dialog's whole life,
		/// so a new threaded dialog cannot start until the previous one has closed.
		/// </summary>
		internal static Mutex mutex = new Mutex(false);
		/// <summary>
		/// Handle of the live dialog, or zero when none; SendParam posts nothing while it is zero.
		/// </summary>
		internal static IntPtr CurrentHandle = IntPtr.Zero;
		/// <summary>
		/// Auto-reset event the dialog thread sets once its handle exists, so the caller waits on
		/// it before posting.
		/// </summary>
		internal static EventWaitHandle formReady = new EventWaitHandle(false, EventResetMode.AutoReset);
		static Thread thread = null;
		/// <summary>
		/// Static so ProgressValueArgs.Cancel sees the same flag on either thread; reset at the
		/// start of each run.
		/// </summary>
		static bool cancel = false;

		private ProgressMethod OnProgressMethod;
		/// <summary>
		/// Guards against running the method again, since Activated fires every time the form
		/// regains focus.
		/// </summary>
		private bool activated;
		private object dataObj;
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.ProgressBarControl progressBar;
		private DevExpress.XtraEditors.SimpleButton cancelButton;
		internal DevExpress.XtraEditors.LabelControl lblHint;
		private DevExpress.XtraEditors.MarqueeProgressBarControl marqueeProgressBarControl;

		internal static bool Cancel
		{
			get { return ProgressForm.cancel; }
		}

		#region WinAPI
		[DllImport("user32.dll", EntryPoint="GetForegroundWindow")]
		internal static extern IntPtr GetForegroundWindow();

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto, Pack=4)]
		internal struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		[DllImport("User32", EntryPoint="GetWindowRect", SetLastError = true)]
		internal static extern int GetWindowRect(IntPtr hWnd, out RECT lpRect);
		#endregion WinAPI

		/// <summary>
		/// Centers the new window on the current foreground window. With Left 100, Right 900 and a
		/// width of 300, X = 100 + (800 - 300) / 2 = 350; Y is worked out the same way. With no
		/// foreground window the base position is kept.
		/// </summary>
		protected override System.Windows.Forms.CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;

				IntPtr hwnd = ProgressForm.GetForegroundWindow();
				if (hwnd != IntPtr.Zero) 
				{
					RECT lpRect;
					ProgressForm.GetWindowRect(hwnd, out lpRect);
					cp.X = lpRect.Left + (lpRect.Right - lpRect.Left - cp.Width) / 2;
					cp.Y = lpRect.Top + (lpRect.Bottom - lpRect.Top - cp.Height) / 2;
				}
				
				return cp;
			}
		}

		/// <summary>
		/// Microsoft Visual Studio for Office - Values Converter constructor
		/// </summary>
		public ProgressForm()
		{
			SkinManager.Default.RegisterAssembly(typeof(AblebitsSP).Assembly);
			InitializeComponent();
		}

		/// <summary>
		/// Microsoft Visual Studio for Office - Values Converter constructor
		/// </summary>
		public ProgressForm(ProgressMethod progressMethod, object ADataObj)
		{
			InitializeComponent();
			
			this.Text = "Values Converter for Microsoft Excel";
			lblHint.Text = "Processing...";

			activated = false;
			Activated += new System.EventHandler(this.OnProgressFormActivated);
			dataObj = ADataObj;
			if (progressMethod != null)
			{
				OnProgressMethod = progressMethod;
			}
		}

#region create in last thread

		/// <summary>
		/// Maximum is written only when it changes. DoEvents pumps pending messages so the bar
		/// repaints and Cancel or Esc are handled while the method is running on this same UI
		/// thread.
		/// </summary>
		internal void SetProgressValue(int pValue, int maxValue)
		{
			if (progressBar.Properties.Maximum != maxValue)
				progressBar.Properties.Maximum = maxValue;
			progressBar.Position = pValue;
			Application.DoEvents();
		}

		/// <summary>
		/// Runs the method once, inside the first activation, so the dialog is already visible.
		/// Afterwards it sets OK unless Cancel already set Cancel, and assigning DialogResult ends
		/// ShowDialog.
		/// </summary>
		private void OnProgressFormActivated(object sender, EventArgs e)
		{
			CurrentHandle = this.Handle;

			if (OnProgressMethod != null)
			{
				if (!activated)
				{
					activated = true;

					Application.DoEvents();
					using (ProgressValueArgs pe = new ProgressValueArgs(this))
					{
						pe.DataObj = dataObj;
						OnProgressMethod(pe);
					}
					if (DialogResult != DialogResult.Cancel)
						DialogResult = DialogResult.OK;
				}
			}
		}

		/// <summary>
		/// Sets the shared flag, which the running method can read through
		/// ProgressValueArgs.Cancel, and closes the dialog.
		/// </summary>
		private void OnCancelButtonClick(object sender, System.EventArgs e)
		{
			cancel = true;
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}
#endregion

		#region API

		/// <summary>
		/// Microsoft Visual Studio for Office - Values Converter. 
		/// Executes a ProgressMethod
		/// </summary>
		public static DialogResult DialogExecute(ProgressMethod progressMethod, bool showProgressDialog, object ADataObj)
		{
			// Without a dialog, the method runs at once with a null owner; with a dialog,
			// ShowDialog triggers activation, which runs it.
			CurrentHandle = IntPtr.Zero;
			cancel = false;

			if (!showProgressDialog)
			{
				if (progressMethod != null)
				{
					using (ProgressValueArgs pe = new ProgressValueArgs(null))
					{
						pe.DataObj = ADataObj;
						progressMethod(pe);
					}
				}
				return DialogResult.OK;
			}

			// otherwise

			ProgressForm progressForm = new ProgressForm(progressMethod, ADataObj);
			DialogResult dr = progressForm.ShowDialog();
			progressForm.Dispose();
			return dr;
		}

		/// <summary>
		/// Microsoft Visual Studio for Office - Values Converter. 
		/// Executes a ProgressMethod in a thread
		/// </summary>
		public static DialogResult DialogExecuteThread(ProgressMethod progressMethod, bool showProgressDialog, object ADataObj)
		{
			CurrentHandle = IntPtr.Zero;
			cancel = false;

			// Blocks here while an earlier dialog thread still holds the mutex.
			mutex.WaitOne();
			thread = new Thread(new ParameterizedThreadStart(OnThreadStart));
			thread.Priority = ThreadPriority.Normal;
			mutex.ReleaseMutex();

			try
			{
				if (!showProgressDialog)
				{
					if (progressMethod != null)
					{
						using (ProgressValueArgs pe = new ProgressValueArgs(null))
						{
							pe.DataObj = ADataObj;
							progressMethod(pe);
						}
					}
				}
				else
				{
					// Reset before Start so a leftover signal cannot let the method run before the
					// new form's handle is published.
					formReady.Reset();
					thread.Start();
					formReady.WaitOne();

					if (progressMethod != null)
					{
						using (ProgressValueArgs pe = new ProgressValueArgs(null))
						{
							pe.DataObj = ADataObj;
							progressMethod(pe);
						}
					}
				}
			}
			finally
			{
				// Posts the terminate command so the dialog closes once the method is done. In
				// no-dialog mode the thread never started, so nothing is posted. The method's
				// result is not used; the call returns OK.
				if (thread.ThreadState == ThreadState.Running)
				{
					MsgProgressCommand.PostMessage(ProgressForm.CurrentHandle, (System.IntPtr)ProgressCommand.cmdTerminateThread, System.IntPtr.Zero);
				}
				thread = null;
			}
			return DialogResult.OK;
		}

		/// <summary>
		/// Creates the form on this thread, so its window messages are handled here, and publishes
		/// the handle before signalling formReady. Clearing CurrentHandle after the dialog closes
		/// stops later posts.
		/// </summary>
		private static void OnThreadStart(object obj)
		{
			mutex.WaitOne();
			ProgressForm progressForm = new ProgressForm(null, null);
			cancel = false;
			CurrentHandle = progressForm.Handle;

			formReady.Set();
			progressForm.TopMost = true;
			progressForm.ShowDialog();
			CurrentHandle = IntPtr.Zero;
			
			progressForm.Dispose();
			mutex.ReleaseMutex();
		}

		#endregion

		protected override void WndProc(ref Message m)
		{
			// The base class handles the message first; custom commands are then read from WParam.
			base.WndProc (ref m);

			if (m.Msg == ProgressForm.MsgProgressCommand)
			{
				switch ((ProgressCommand)(int)m.WParam)
				{
					case ProgressCommand.cmdParamChanged:
						// LParam was allocated by SendParam and is owned by this handler, which
						// frees it after reading. Empty text keeps the current label. MaxValue
						// above zero shows the determinate bar, and zero shows the marquee; a
						// position of 0 is not applied.
						if (m.LParam != IntPtr.Zero)
						{
							ProgressValueParams ps = (ProgressValueParams)Marshal.PtrToStructure(m.LParam, typeof(ProgressValueParams));
							string str = ps.Text;
							if (str != string.Empty) lblHint.Text = str;
							if (ps.MaxValue > 0)
							{
								progressBar.Properties.Maximum = ps.MaxValue;
								progressBar.Visible = true;
								marqueeProgressBarControl.Visible = false;
							}
							else
							{
								progressBar.Visible = false;
								marqueeProgressBarControl.Visible = true;
							}
							if (ps.Position > 0) progressBar.Position = ps.Position;

							Marshal.FreeHGlobal(m.LParam);
						}
						break;
					case ProgressCommand.cmdTerminateThread:
						DialogResult = DialogResult.OK;
						break;
				}
			}
		}

		/// <summary>
		/// KeyPreview lets the form see Esc before its child controls; Esc has the same effect as
		/// the Cancel button.
		/// </summary>
		private void OnFormKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				cancel = true;
				DialogResult = DialogResult.Cancel;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
            this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.lblHint = new DevExpress.XtraEditors.LabelControl();
            this.marqueeProgressBarControl = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.marqueeProgressBarControl.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(12, 25);
            this.progressBar.Name = "progressBar";
            this.progressBar.Properties.LookAndFeel.SkinName = "Blue";
            this.progressBar.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
            this.progressBar.Properties.ShowTitle = true;
            this.progressBar.Size = new System.Drawing.Size(279, 18);
            this.progressBar.TabIndex = 0;
            this.progressBar.Visible = false;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(106, 53);
            this.cancelButton.LookAndFeel.SkinName = "Blue";
            this.cancelButton.LookAndFeel.UseDefaultLookAndFeel = false;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(84, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // lblHint
            // 
            this.lblHint.Location = new System.Drawing.Point(14, 10);
            this.lblHint.LookAndFeel.SkinName = "Blue";
            this.lblHint.LookAndFeel.UseDefaultLookAndFeel = false;
            this.lblHint.Name = "lblHint";
            this.lblHint.Size = new System.Drawing.Size(63, 13);
            this.lblHint.TabIndex = 2;
            this.lblHint.Text = "Processing...";
            // 
            // marqueeProgressBarControl
            // 
            this.marqueeProgressBarControl.EditValue = 0;
            this.marqueeProgressBarControl.Location = new System.Drawing.Point(12, 25);
            this.marqueeProgressBarControl.Name = "marqueeProgressBarControl";
            this.marqueeProgressBarControl.Size = new System.Drawing.Size(279, 18);
            this.marqueeProgressBarControl.TabIndex = 3;
            // 
            // ProgressForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(303, 91);
            this.ControlBox = false;
            this.Controls.Add(this.marqueeProgressBarControl);
            this.Controls.Add(this.lblHint);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.LookAndFeel.SkinName = "Blue";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "ProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ProgressForm";
            this.TopMost = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFormKeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.marqueeProgressBarControl.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

	}

#region ProgressValueArgs class

	/// <summary>
	/// Microsoft Visual Studio for Office - Values Converter. 
	/// Represents the class contains the progress value arg parameters
	/// </summary>
	public class ProgressValueArgs: EventArgs, IDisposable
	{
		internal object DataObj;
		private string text = string.Empty;
		private int position = 0;
		private int maxValue = 0;
		private ProgressForm owner;	

		/// <summary>
		/// A non-null owner makes updates act on the form's controls directly; a null owner routes
		/// them through SendParam.
		/// </summary>
		internal ProgressValueArgs(ProgressForm AOwner)
		{
			owner = AOwner;
		}

		internal int MaxValue
		{
			get { return maxValue; }
			// Setting the maximum also resets position to 0 and reports both values.
			set
			{
				maxValue = value;
				position = 0;
				if (owner != null)
					owner.SetProgressValue(position, maxValue);
				else SendParam();
			}
		}

		internal string Text
		{
			get { return text; }
			set 
			{ 
				text = value;
				if (owner != null) owner.lblHint.Text = text;
				else SendParam();
			}
		}

		/// <summary>
		/// Copies the current text, maximum and position into newly allocated unmanaged memory and
		/// posts its pointer; WndProc frees it.
		/// </summary>
		private void SendParam()
		{
			if (ProgressForm.CurrentHandle != IntPtr.Zero)
			{
				ProgressValueParams ps = new ProgressValueParams();
				ps.Position = position;
				ps.MaxValue = maxValue;
				ps.Text = text;
				IntPtr lp = Marshal.AllocHGlobal(Marshal.SizeOf(ps));
				Marshal.StructureToPtr(ps, lp, false);
				ProgressForm.MsgProgressCommand.PostMessage(ProgressForm.CurrentHandle, (System.IntPtr)ProgressCommand.cmdParamChanged, lp);
			}
		}

		internal bool Cancel
		{
			get { return ProgressForm.Cancel; }
		}

		/// <summary>
		/// Reports the current position and then increments it, so the first call shows 0 and the
		/// next shows 1.
		/// </summary>
		internal void UpdatePosition()
		{
			if (owner != null)
				owner.SetProgressValue(position, maxValue);
			else SendParam();
			position++;
		}

		/// <summary>
		/// Clamps to the maximum: with maxValue 100, a request of 150 reports 100.
		/// </summary>
		internal void UpdatePosition(int aPosition)
		{
			position = aPosition;
			if (aPosition > maxValue) position = maxValue;
			if (owner != null)
				owner.SetProgressValue(position, maxValue);
			else SendParam();
		}

		void IDisposable.Dispose()
		{
		}

	}

#endregion ProgressValueArgs class

}
