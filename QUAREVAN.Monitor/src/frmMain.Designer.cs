namespace QUAREVAN.Monitor
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.launcherIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.ctxTrayIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commConfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resumeListeningMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tmrBalloon = new System.Windows.Forms.Timer(this.components);
            this.ctxTrayIcon.SuspendLayout();
            this.SuspendLayout();
            // 
            // launcherIcon
            // 
            this.launcherIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            resources.ApplyResources(this.launcherIcon, "launcherIcon");
            this.launcherIcon.ContextMenuStrip = this.ctxTrayIcon;
            // 
            // ctxTrayIcon
            // 
            this.ctxTrayIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.commConfToolStripMenuItem,
            this.resumeListeningMenuItem,
            this.toolStripSeparator1,
            this.quitToolStripMenuItem});
            this.ctxTrayIcon.Name = "ctxTrayIcon";
            resources.ApplyResources(this.ctxTrayIcon, "ctxTrayIcon");
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // commConfToolStripMenuItem
            // 
            this.commConfToolStripMenuItem.Name = "commConfToolStripMenuItem";
            resources.ApplyResources(this.commConfToolStripMenuItem, "commConfToolStripMenuItem");
            this.commConfToolStripMenuItem.Click += new System.EventHandler(this.commConfToolStripMenuItem_Click);
            // 
            // resumeListeningMenuItem
            // 
            this.resumeListeningMenuItem.Name = "resumeListeningMenuItem";
            resources.ApplyResources(this.resumeListeningMenuItem, "resumeListeningMenuItem");
            this.resumeListeningMenuItem.Click += new System.EventHandler(this.resumeListeningMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            resources.ApplyResources(this.quitToolStripMenuItem, "quitToolStripMenuItem");
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // frmMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ctxTrayIcon.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NotifyIcon launcherIcon;
        private System.Windows.Forms.ContextMenuStrip ctxTrayIcon;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.Timer tmrBalloon;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resumeListeningMenuItem;
        private System.Windows.Forms.ToolStripMenuItem commConfToolStripMenuItem;
    }
}
