namespace webSCADA.ProtectedPage
{
    public partial class District
    {
        protected global::System.Web.UI.WebControls.Literal lit;
    }
}
