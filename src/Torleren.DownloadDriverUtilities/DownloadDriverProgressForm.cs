/*
 * Shows the progress of a driver download while the download itself runs on a background thread.
 * The bar allows 10 units per driver. Each finished driver sets the bar to a multiple of 10, and a
 * half-second timer fills in up to 9 single units in between so the bar moves while a file is
 * still downloading. Events from the download object arrive on the worker thread, and each handler
 * re-runs itself on the UI thread through Invoke. A pause event disposes the timer and a resume
 * event creates a new one. Cancel, closing the window and Open Folder all stop the timer before
 * the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Diagnostics;
using System.Reflection;

namespace Torleren.DownloadDriverUtilities
{
	public class DownloadDriverProgressForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label currentFileDownloadLabel;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Number of drivers finished so far. It sets the bar to a multiple of 10.
		/// </summary>
		private int driverDownLoadCount;
		/// <summary>
		/// Timer steps added since the last finished driver. It is reset to 0 on each
		/// DriverDownloaded event.
		/// </summary>
		private int babyStepCount;
		private System.Threading.Timer timer;
		private DriverDetailsCollection driverDetails;
		private DownLoadDriver downLoadDriver;
		private System.Windows.Forms.Button openFolderButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Threading.Thread downloadThread;
		/// <summary>
		/// The shared settings instance, read only for the DownloadDriverLocation folder when Open
		/// Folder is clicked.
		/// </summary>
		private AppSettingsManager settingsManager = AppSettingsManager.GetInstance();
		private static ResourceManager resourceManager = new ResourceManager("Torleren.DownloadDriverUtilities.Resources.Strings", typeof(DownloadDriverProgressForm).Assembly);
		private TimerCallback timerDelegate;
		private System.ComponentModel.Container components = null;

		public DownloadDriverProgressForm(System.Windows.Forms.Form parent, DriverDetailsCollection driverDetails)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Localize the strings
			//
			this.cancelButton.Text = resourceManager.GetString("Cancel");
			
			this.label2.Text = resourceManager.GetString("Downloading");
			
			this.openFolderButton.Text = resourceManager.GetString("OpenFolder");
			
			this.Text = resourceManager.GetString("MainTitle");
			
			this.driverDetails = driverDetails;

			// Set the progress bar maximium
			this.SetProgressBarMaximum = driverDetails.DriverDetails.Length * 10;

			// Open folder button is disabled until the download is completed
			this.openFolderButton.Enabled = false;
			
			// The delegate is created once and reused each time the resume handler creates a new
			// timer.
			timerDelegate = new TimerCallback(incrementBabyStepCount);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (timer != null)
				{
					timer.Dispose();
				}
				if(components != null)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DownloadDriverProgressForm));
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.cancelButton = new System.Windows.Forms.Button();
			this.currentFileDownloadLabel = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.openFolderButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 72);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(392, 23);
			this.progressBar.TabIndex = 1;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(328, 112);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(82, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// currentFileDownloadLabel
			// 
			this.currentFileDownloadLabel.Location = new System.Drawing.Point(8, 40);
			this.currentFileDownloadLabel.Name = "currentFileDownloadLabel";
			this.currentFileDownloadLabel.Size = new System.Drawing.Size(400, 23);
			this.currentFileDownloadLabel.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(248, 23);
			this.label2.TabIndex = 4;
			// 
			// openFolderButton
			// 
			this.openFolderButton.Location = new System.Drawing.Point(240, 112);
			this.openFolderButton.Name = "openFolderButton";
			this.openFolderButton.Size = new System.Drawing.Size(82, 23);
			this.openFolderButton.TabIndex = 6;
			this.openFolderButton.Click += new System.EventHandler(this.openFolderButton_Click);
			// 
			// DownLoadProgressForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(416, 144);
			this.Controls.Add(this.openFolderButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.currentFileDownloadLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.progressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DownLoadProgressForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);

		}
		#endregion
		
		#region Events
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			
			// As a background thread, the worker does not keep the process alive once the form and
			// the message loop have ended.
			downloadThread = new System.Threading.Thread(new ThreadStart(BeginDownLoad));
			downloadThread.IsBackground = true;
			downloadThread.Start();

			// The first tick comes after 500 ms and then one every 500 ms. The callback runs on a
			// thread-pool thread, so incrementBabyStepCount marshals itself to the UI thread.
			timer = new System.Threading.Timer(timerDelegate, null, 500, 500);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);

			// Closing the form, by its title bar too, stops the timer and a running download as
			// Cancel does, so neither calls into the closed form.
			if (timer != null)
			{
				timer.Dispose();
			}

			// A download still running is marked cancelled and complete before the worker is
			// aborted. Its ThreadAbortException handler then leaves the form alone.
			if (!downLoadDriver.DownLoadComplete)
			{
				downLoadDriver.DownLoadCancelled = true;
				downLoadDriver.DownLoadComplete = true;
				downloadThread.Abort();
			}
		}
		#endregion
		
		#region Properties
		public string CurrentDownloadFileName
		{
			set
			{
				this.currentFileDownloadLabel.Text = value;
				this.Refresh();
			}
		}

		public int SetProgressBarMaximum
		{
			set
			{
				this.progressBar.Maximum=value;
			}
		}

		public int IncrementProgressBar
		{
			set
			{
				// ProgressBar.Increment adds to the current Value and clamps the result to
				// Maximum.
				this.progressBar.Increment(value);
				this.Refresh();
			}
		}

		public bool DownLoadCancelled
		{
			get
			{
				return downLoadDriver.DownLoadCancelled;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Runs on the worker thread. The handlers are attached before DownLoadDrivers, which runs
		/// until every driver is done. After success or an error, the Cancel button turns into
		/// Close. After an abort, the last Invoke is never reached.
		/// </summary>
		public void BeginDownLoad()
		{
			downLoadDriver = new DownLoadDriver(driverDetails);
			downLoadDriver.DriverDownloaded += new EventHandler(downLoadDriver_DriverDownloaded);
			downLoadDriver.DownloadingDriver += new DownLoadingDriverEventHandler(downLoadDriver_DownloadingDriver);
			downLoadDriver.DriverDownloadPause += new EventHandler(downLoadDriver_DriverDownloadPause);
			downLoadDriver.DriverDownloadResume += new EventHandler(downLoadDriver_DriverDownloadResume);

			try
			{
				downLoadDriver.DownLoadDrivers();

				this.Invoke(new MethodInvoker(delegate()
				                              {
				                              	this.openFolderButton.Enabled = true;
				                              }));
			}
			catch (ThreadAbortException)
			{
				// Only Cancel or closing the form aborts the worker, and the form is then closed, so
				// the worker leaves it alone. The runtime raises the abort again at the end of this
				// block, which ends the thread.
			}
			catch
			{
				this.Invoke(new MethodInvoker(delegate()
				                              {
				                              	this.progressBar.Value = 0;
				                              	this.label2.Text = resourceManager.GetString("DownloadError");
				                              }));
			}

			this.Invoke(new MethodInvoker(delegate()
			                              {
			                              	this.cancelButton.Text = resourceManager.GetString("Close");
			                              }));
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			if (timer != null)
			{
				timer.Dispose();
			}

			if (!downLoadDriver.DownLoadComplete)
			{
				downLoadDriver.DownLoadCancelled = true;
				this.cancelButton.Text = "Close";
				downLoadDriver.DownLoadComplete = true;
				downloadThread.Abort();
			}

			// Close raises OnClosing. DownLoadComplete is already true by then, so the worker is
			// not aborted a second time.
			this.Close();
		}

		#endregion

		private void downLoadDriver_DriverDownloaded(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EventHandler(downLoadDriver_DriverDownloaded),new object[]{sender, e});			
				return;
			}

			this.driverDownLoadCount ++;
			// For example, with 3 drivers the Maximum is 30. After the second file the Value is
			// set to 20, and the timer can then add up to 9 more, to 29, before the third file
			// sets it to 30.
			this.progressBar.Value = 10 * this.driverDownLoadCount;
			this.babyStepCount = 0;
		}

		private void downLoadDriver_DownloadingDriver(object sender, DownLoadingDriverEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new DownLoadingDriverEventHandler(downLoadDriver_DownloadingDriver),new object[]{sender, e});			
				return;
			}

			this.CurrentDownloadFileName = e.DownloadDriverURL;
		}

		private void openFolderButton_Click(object sender, System.EventArgs e)
		{
			Process explorerProcess = new Process();
			explorerProcess.StartInfo.FileName = "explorer";
			// An empty setting starts explorer with no arguments. Close only releases the Process
			// object and leaves explorer running.
			explorerProcess.StartInfo.Arguments = settingsManager.GetValue("DownloadDriverLocation",string.Empty);
			explorerProcess.Start();
			explorerProcess.Close();
			if (timer != null)
			{
				timer.Dispose();
			}
			this.Close();
		}

		private void incrementBabyStepCount(Object state)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new TimerCallback(incrementBabyStepCount),new object[]{state});			
				return;
			}

			// babyStepCount goes from 0 to 8, which allows 9 steps per driver. This keeps the bar
			// one unit below the next multiple of 10 that DriverDownloaded sets.
			if (this.babyStepCount <= 8)
			{
				babyStepCount++;
				this.IncrementProgressBar = 1;
			}
		}

		private void downLoadDriver_DriverDownloadPause(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EventHandler(downLoadDriver_DriverDownloadPause),new object[]{sender, e});			
				return;
			}

			// Nulling the field lets the resume handler know to create a new timer, and lets the
			// other handlers skip disposing it again.
			this.timer.Dispose();
			this.timer = null;
		}

		private void downLoadDriver_DriverDownloadResume(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EventHandler(downLoadDriver_DriverDownloadResume),new object[]{sender, e});			
				return;
			}

			if (timer == null)
			{
				timer = new System.Threading.Timer(timerDelegate, null, 500, 500);
			}
		}
	}
}
