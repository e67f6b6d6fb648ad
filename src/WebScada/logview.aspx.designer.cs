namespace WebScada {
    
    
    public partial class logview {
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        protected global::System.Web.UI.WebControls.Literal logdata;
    }
}
