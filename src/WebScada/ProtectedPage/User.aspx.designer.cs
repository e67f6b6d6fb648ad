namespace webSCADA.ProtectedPage
{
    public partial class User
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl caption;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden UserID;
        protected global::System.Web.UI.HtmlControls.HtmlInputText Name;
        protected global::System.Web.UI.HtmlControls.HtmlInputText LoginName;
        protected global::System.Web.UI.HtmlControls.HtmlInputPassword Password;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl prompt;
        protected global::System.Web.UI.HtmlControls.HtmlSelect Role;
        protected global::System.Web.UI.HtmlControls.HtmlButton btnSubmit;
        protected global::System.Web.UI.WebControls.Literal lit;
    }
}
