namespace OutlookAddIn_VSTO
{
    partial class Ribbon_Mail : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private System.ComponentModel.IContainer components;

        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupRibbon;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab tab1;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonRibbonMail;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonRibbonMailAnalyzer;
        public System.Windows.Forms.Timer addinTrackingTimer;
        private System.Windows.Forms.Timer analysisTimer;
        private System.Windows.Forms.Timer addinStartTimer;

        public Ribbon_Mail()
            : base(Globals.Factory.GetRibbonFactory())
        {
            this.InitializeComponent();
        }

        /// <summary> 
        /// Dispose of any resources being used.
        /// </summary>
        /// <param name="disposing">if true, dispose of managed resources, false otherwise.</param>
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
            this.components = new System.ComponentModel.Container();
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncher1 = this.Factory.CreateRibbonDialogLauncher();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Ribbon_Mail));
            this.tab1 = this.Factory.CreateRibbonTab();
            this.groupRibbon = this.Factory.CreateRibbonGroup();
            this.buttonRibbonMail = this.Factory.CreateRibbonButton();
            this.buttonRibbonMailAnalyzer = this.Factory.CreateRibbonButton();
            this.addinTrackingTimer = new System.Windows.Forms.Timer(this.components);
            this.analysisTimer = new System.Windows.Forms.Timer(this.components);
            this.addinStartTimer = new System.Windows.Forms.Timer(this.components);
            this.tab1.SuspendLayout();
            this.groupRibbon.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab1
            // 
            this.tab1.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.tab1.ControlId.OfficeId = "TabMail";
            this.tab1.Groups.Add(this.groupRibbon);
            this.tab1.Label = "TabMail";
            this.tab1.Name = "tab1";
            // 
            // groupRibbon
            // 
            this.groupRibbon.DialogLauncher = ribbonDialogLauncher1;
            this.groupRibbon.Items.Add(this.buttonRibbonMail);
            this.groupRibbon.Items.Add(this.buttonRibbonMailAnalyzer);
            this.groupRibbon.Label = "E-mail Threat Analyzer";
            this.groupRibbon.Name = "groupRibbon";
            this.groupRibbon.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.groupRibbon_DialogLauncherClick);
            // 
            // buttonRibbonMail
            // 
            this.buttonRibbonMail.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonRibbonMail.Image = ((System.Drawing.Image)(resources.GetObject("buttonRibbonMail.Image")));
            this.buttonRibbonMail.Label = "Report E-mail";
            this.buttonRibbonMail.Name = "buttonRibbonMail";
            this.buttonRibbonMail.ScreenTip = "Report Suspicious E-mail";
            this.buttonRibbonMail.ShowImage = true;
            this.buttonRibbonMail.SuperTip = "Click the button to report e-mail that you found suspicious";
            this.buttonRibbonMail.Visible = false;
            this.buttonRibbonMail.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonRibbonMail_Click);
            // 
            // buttonRibbonMailAnalyzer
            // 
            this.buttonRibbonMailAnalyzer.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonRibbonMailAnalyzer.Image = ((System.Drawing.Image)(resources.GetObject("buttonRibbonMailAnalyzer.Image")));
            this.buttonRibbonMailAnalyzer.Label = "Show E-Mail Details";
            this.buttonRibbonMailAnalyzer.Name = "buttonRibbonMailAnalyzer";
            this.buttonRibbonMailAnalyzer.ShowImage = true;
            this.buttonRibbonMailAnalyzer.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonRibbonMailAnalyzer_Click);
            // 
            // addinTrackingTimer
            // 
            this.addinTrackingTimer.Tick += new System.EventHandler(this.AddinTrackingTimer_OnTimedEvent);
            // 
            // analysisTimer
            // 
            this.analysisTimer.Tick += new System.EventHandler(this.analysisTimer_Tick);
            // 
            // addinStartTimer
            // 
            this.addinStartTimer.Enabled = true;
            this.addinStartTimer.Interval = 3000;
            this.addinStartTimer.Tick += new System.EventHandler(this.addinStartTimer_Tick);
            // 
            // Ribbon_Mail
            // 
            this.Name = "Ribbon_Mail";
            this.RibbonType = "Microsoft.Outlook.Explorer";
            this.Tabs.Add(this.tab1);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.Ribbon_Mail_Load);
            this.tab1.ResumeLayout(false);
            this.tab1.PerformLayout();
            this.groupRibbon.ResumeLayout(false);
            this.groupRibbon.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }

        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get { return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector); }
        }

        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get { return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer); }
        }

        internal Ribbon_Mail Ribbon_Mail
        {
            get { return this.GetRibbon<Ribbon_Mail>(); }
        }

        internal Ribbon_ReadMessage Ribbon_ReadMessage
        {
            get { return this.GetRibbon<Ribbon_ReadMessage>(); }
        }
    }
}
