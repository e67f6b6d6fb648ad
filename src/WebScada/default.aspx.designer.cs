namespace webSCADA
{
    public partial class _default
    {
        protected global::System.Web.UI.HtmlControls.HtmlInputText LoginName;

        protected global::System.Web.UI.HtmlControls.HtmlInputPassword Password;

        protected global::System.Web.UI.WebControls.CheckBox RememberMe;

        protected global::System.Web.UI.WebControls.Button btnLogin;

        protected global::System.Web.UI.WebControls.Label lblmsg;

        protected global::System.Web.UI.WebControls.Literal lit;
    }
}
