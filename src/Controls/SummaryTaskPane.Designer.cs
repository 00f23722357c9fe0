namespace OutlookAddIn_VSTO.Controls
{
    partial class SummaryTaskPane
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
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.WebBrowserSummaryTaskPane = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // WebBrowserSummaryTaskPane
            // 
            this.WebBrowserSummaryTaskPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WebBrowserSummaryTaskPane.Location = new System.Drawing.Point(0, 0);
            this.WebBrowserSummaryTaskPane.MinimumSize = new System.Drawing.Size(20, 20);
            this.WebBrowserSummaryTaskPane.Name = "WebBrowserSummaryTaskPane";
            this.WebBrowserSummaryTaskPane.Size = new System.Drawing.Size(1011, 68);
            this.WebBrowserSummaryTaskPane.TabIndex = 0;
            this.WebBrowserSummaryTaskPane.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.WebBrowserSummaryTaskPane_DocumentCompleted);
            // 
            // SummaryTaskPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.WebBrowserSummaryTaskPane);
            this.Name = "SummaryTaskPane";
            this.Size = new System.Drawing.Size(1011, 68);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.WebBrowser WebBrowserSummaryTaskPane;
    }
}
