/*
 * Shows one row per job in a details list and acts on the selected job: stop, start or remove,
 * plus opening the settings window. Rows are refreshed from the jobs' properties once a second by
 * a timer, after each button action, and when a job raises a state or progress event. Events are
 * posted onto the UI thread. Each row keeps its Job in Tag, so the selected row leads straight to
 * its job. Minimizing can show a tray balloon; double-clicking the tray icon, or Reactivate from
 * any thread, brings the window back.
 */
using System;
using System.Windows.Forms;
using slinger.Controller;

namespace slinger.View
{
    /// <summary>
    /// The main window: lists each job with its state, progress, peers and message, and acts on
    /// the selected job.
    /// </summary>
    public class StatusForm
        : Form
    {
        private readonly JobController jobController;
        /// <summary>
        /// Reused while open; once closed and disposed it is replaced on the next click.
        /// </summary>
        private SettingsForm settingsForm;

        private System.Windows.Forms.ListView JobListView;
        private System.Windows.Forms.ColumnHeader NameColumn;
        private System.Windows.Forms.ColumnHeader StateColumn;
        private System.Windows.Forms.ColumnHeader ProgressColumn;
        private System.Windows.Forms.ColumnHeader PeersColumn;
        private System.Windows.Forms.ColumnHeader MessageColumn;
        private System.Windows.Forms.Button StopButton;
        private System.Windows.Forms.Button StartButton;
        private System.Windows.Forms.Button RemoveButton;
        private System.Windows.Forms.Button SettingsButton;
        private System.Windows.Forms.NotifyIcon TrayIcon;
        private System.Windows.Forms.Timer RefreshTimer;
        /// <summary>
        /// Owns the tray icon and the timer, so Dispose releases them with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public StatusForm(JobController jobController)
        {
            this.jobController = jobController;
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The list stretches with the window and the buttons stay anchored to the bottom edge. The
        /// timer is enabled here, so refreshing starts with the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusForm));
            this.JobListView = new System.Windows.Forms.ListView();
            this.NameColumn = new System.Windows.Forms.ColumnHeader();
            this.StateColumn = new System.Windows.Forms.ColumnHeader();
            this.ProgressColumn = new System.Windows.Forms.ColumnHeader();
            this.PeersColumn = new System.Windows.Forms.ColumnHeader();
            this.MessageColumn = new System.Windows.Forms.ColumnHeader();
            this.StopButton = new System.Windows.Forms.Button();
            this.StartButton = new System.Windows.Forms.Button();
            this.RemoveButton = new System.Windows.Forms.Button();
            this.SettingsButton = new System.Windows.Forms.Button();
            this.TrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.NameColumn.Text = "Name";
            this.NameColumn.Width = 160;
            this.StateColumn.Text = "State";
            this.StateColumn.Width = 90;
            this.ProgressColumn.Text = "Progress";
            this.PeersColumn.Text = "Peers";
            this.PeersColumn.Width = 50;
            this.MessageColumn.Text = "Message";
            this.MessageColumn.Width = 200;
            this.JobListView.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.JobListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.NameColumn, this.StateColumn, this.ProgressColumn, this.PeersColumn, this.MessageColumn});
            this.JobListView.FullRowSelect = true;
            this.JobListView.HideSelection = false;
            this.JobListView.Location = new System.Drawing.Point(9, 9);
            this.JobListView.MultiSelect = false;
            this.JobListView.Name = "JobListView";
            this.JobListView.Size = new System.Drawing.Size(582, 220);
            this.JobListView.TabIndex = 0;
            this.JobListView.View = System.Windows.Forms.View.Details;
            this.StopButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.StopButton.Location = new System.Drawing.Point(9, 237);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(75, 23);
            this.StopButton.TabIndex = 1;
            this.StopButton.Text = "Stop";
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            this.StartButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.StartButton.Location = new System.Drawing.Point(90, 237);
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new System.Drawing.Size(75, 23);
            this.StartButton.TabIndex = 2;
            this.StartButton.Text = "Start";
            this.StartButton.Click += new System.EventHandler(this.StartButton_Click);
            this.RemoveButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.RemoveButton.Location = new System.Drawing.Point(171, 237);
            this.RemoveButton.Name = "RemoveButton";
            this.RemoveButton.Size = new System.Drawing.Size(75, 23);
            this.RemoveButton.TabIndex = 3;
            this.RemoveButton.Text = "Remove";
            this.RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
            this.SettingsButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.SettingsButton.Location = new System.Drawing.Point(516, 237);
            this.SettingsButton.Name = "SettingsButton";
            this.SettingsButton.Size = new System.Drawing.Size(75, 23);
            this.SettingsButton.TabIndex = 4;
            this.SettingsButton.Text = "Settings";
            this.SettingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
            this.TrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.TrayIcon.Text = "Slinger";
            this.TrayIcon.DoubleClick += new System.EventHandler(this.TrayIcon_DoubleClick);
            this.RefreshTimer.Enabled = true;
            this.RefreshTimer.Interval = 1000;
            this.RefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 268);
            this.Controls.Add(this.JobListView);
            this.Controls.Add(this.StopButton);
            this.Controls.Add(this.StartButton);
            this.Controls.Add(this.RemoveButton);
            this.Controls.Add(this.SettingsButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "StatusForm";
            this.Text = "Slinger";
            this.ResumeLayout(false);
        }

        #region Public methods

        /// <summary>
        /// Lists the job and follows its events.
        /// </summary>
        public void AddJob(Job job)
        {
            // Five empty subitems, one per column, so UpdateItem can set SubItems 0 to 4 by index.
            ListViewItem item = new ListViewItem(new string[5]);
            item.Tag = job;
            JobListView.Items.Add(item);
            UpdateItem(item);
            // AddJob touches the list, so it must run on the UI thread; the handlers themselves
            // only post UpdateAll.
            job.StateChangeEvent += Job_Changed;
            job.ProgressEvent += Job_Changed;
        }

        /// <summary>
        /// Brings the window back to the front; may be called from any thread.
        /// </summary>
        public void Reactivate()
        {
            if (InvokeRequired)
            {
                // BeginInvoke posts the call to the UI thread and returns at once, so the calling
                // thread is not blocked.
                BeginInvoke(new MethodInvoker(Reactivate));
                return;
            }
            Show();
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Applies the settings that take effect at once and refreshes every job's row.
        /// </summary>
        public void UpdateAll()
        {
            // The share ratio is pushed into the running scheduler before the rows are redrawn.
            jobController.Scheduler.ShareRatio = Global.ShareRatio;
            foreach (ListViewItem item in JobListView.Items)
                UpdateItem(item);
        }

        #endregion Public methods

        private static void UpdateItem(ListViewItem item)
        {
            Job job = (Job)item.Tag;
            item.SubItems[0].Text = job.Name;
            item.SubItems[1].Text = job.State.ToString();
            // No decimals: a progress of 42.6 shows as 43%.
            item.SubItems[2].Text = string.Format("{0:0}%", job.Progress);
            item.SubItems[3].Text = job.NumEndpointConnections.ToString();
            item.SubItems[4].Text = job.Message;
        }

        private Job SelectedJob
        {
            // Null when nothing is selected; MultiSelect is off, so at most one row can be
            // selected.
            get { return JobListView.SelectedItems.Count == 0 ? null : (Job)JobListView.SelectedItems[0].Tag; }
        }

        /// <summary>
        /// BeginInvoke throws before the window's handle exists, so events raised that early are
        /// dropped and the timer's next refresh covers them.
        /// </summary>
        private void Job_Changed(object sender, EventArgs e)
        {
            // The jobs raise their events on worker threads.
            if (IsHandleCreated)
                BeginInvoke(new MethodInvoker(UpdateAll));
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            UpdateAll();
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            if (SelectedJob == null) return;
            SelectedJob.Stop();
            // Redraws at once rather than waiting for the timer.
            UpdateAll();
        }

        private void StartButton_Click(object sender, EventArgs e)
        {
            if (SelectedJob == null) return;
            SelectedJob.Start();
            UpdateAll();
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            // The job is stopped, taken out of the scheduler and Delete is called. Only then are
            // its events unhooked and its row dropped, so the selected row still points at it
            // until the end.
            Job job = SelectedJob;
            if (job == null) return;
            job.Stop();
            job.RemoveFromScheduler();
            job.Delete();
            job.StateChangeEvent -= Job_Changed;
            job.ProgressEvent -= Job_Changed;
            JobListView.Items.Remove(JobListView.SelectedItems[0]);
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            // Opens a new window only when there is none or it was closed.
            if (settingsForm == null || settingsForm.IsDisposed)
                settingsForm = new SettingsForm(this);
            settingsForm.Show();
            settingsForm.Activate();
        }

        private void TrayIcon_DoubleClick(object sender, EventArgs e)
        {
            Reactivate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The balloon appears on each minimize while the setting is on and stays up to 3000
            // ms.
            if (WindowState == FormWindowState.Minimized && Global.ShowAppMinimizedBalloon)
            {
                TrayIcon.Visible = true;
                TrayIcon.ShowBalloonTip(3000, "Slinger", "Slinger is still running.", ToolTipIcon.Info);
            }
        }
    }
}
