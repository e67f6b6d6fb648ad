namespace webSCADA.ProtectedPage
{
    public partial class SensorList
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl caption;
        protected global::System.Web.UI.WebControls.Repeater rep;
        protected global::System.Web.UI.WebControls.Literal lit;
    }
}
