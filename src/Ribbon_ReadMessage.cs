namespace OutlookAddIn_VSTO
{
    /// <summary>
    /// The ribbon of the read window; it holds no controls of its own.
    /// </summary>
    public partial class Ribbon_ReadMessage : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        public Ribbon_ReadMessage()
            : base(Globals.Factory.GetRibbonFactory())
        {
            this.Name = "Ribbon_ReadMessage";
            this.RibbonType = "Microsoft.Outlook.Mail.Read";
        }
    }
}
