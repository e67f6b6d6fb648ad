namespace webSCADA.ProtectedPage
{
    public partial class UserList
    {
        protected global::System.Web.UI.WebControls.Repeater rep;
        protected global::System.Web.UI.WebControls.Literal lit;
    }
}
