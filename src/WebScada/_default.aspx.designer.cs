namespace WebScada {
    
    
    public partial class _default {
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        protected global::System.Web.UI.WebControls.Label startscada;
        
        protected global::System.Web.UI.WebControls.Label ioserverport;
        
        protected global::System.Web.UI.WebControls.Label ioserver;
        
        protected global::System.Web.UI.WebControls.Label tcpqueryport;
        
        protected global::System.Web.UI.WebControls.Label tcpquery;
        
        protected global::System.Web.UI.WebControls.Label state;
    }
}
