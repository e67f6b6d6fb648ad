namespace webSCADA.ProtectedPage
{
    public partial class Station
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl caption;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden StationID;
        protected global::System.Web.UI.HtmlControls.HtmlInputText StationSN;
        protected global::System.Web.UI.HtmlControls.HtmlInputText StationName;
        protected global::System.Web.UI.HtmlControls.HtmlInputText Longitude;
        protected global::System.Web.UI.HtmlControls.HtmlInputText Latitude;
        protected global::System.Web.UI.HtmlControls.HtmlSelect EquipmentName;
        protected global::System.Web.UI.HtmlControls.HtmlInputText PostInterval;
        protected global::System.Web.UI.HtmlControls.HtmlInputText CollectInterval;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DistrictName;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden DistrictID;
        protected global::System.Web.UI.HtmlControls.HtmlButton btnSubmit;
        protected global::System.Web.UI.WebControls.Literal lit;
    }
}
