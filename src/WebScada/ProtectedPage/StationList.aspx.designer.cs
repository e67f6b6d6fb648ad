namespace webSCADA.ProtectedPage
{
    public partial class StationList
    {
        protected global::System.Web.UI.WebControls.Repeater rep;
        protected global::System.Web.UI.WebControls.Literal lit;
    }
}
