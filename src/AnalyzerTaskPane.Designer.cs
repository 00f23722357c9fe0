namespace OutlookAddIn_VSTO
{
    partial class AnalyzerTaskPane
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.WebBrowser WebBrowserAnalyserTaskPane;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.WebBrowserAnalyserTaskPane = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // WebBrowserAnalyserTaskPane
            // 
            this.WebBrowserAnalyserTaskPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WebBrowserAnalyserTaskPane.Location = new System.Drawing.Point(0, 0);
            this.WebBrowserAnalyserTaskPane.MinimumSize = new System.Drawing.Size(20, 20);
            this.WebBrowserAnalyserTaskPane.Name = "WebBrowserAnalyserTaskPane";
            this.WebBrowserAnalyserTaskPane.Size = new System.Drawing.Size(400, 563);
            this.WebBrowserAnalyserTaskPane.TabIndex = 1;
            this.WebBrowserAnalyserTaskPane.Url = new System.Uri("", System.UriKind.Relative);
            this.WebBrowserAnalyserTaskPane.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.WebBrowserAnalyserTaskPane_DocumentCompleted);
            // 
            // AnalyserTaskPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.WebBrowserAnalyserTaskPane);
            this.Name = "AnalyserTaskPane";
            this.Size = new System.Drawing.Size(400, 563);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
