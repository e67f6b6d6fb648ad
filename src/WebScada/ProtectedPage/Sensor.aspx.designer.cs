namespace webSCADA.ProtectedPage
{
    public partial class Sensor
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl caption;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden SensorID;
        protected global::System.Web.UI.HtmlControls.HtmlInputText SensorName;
        protected global::System.Web.UI.HtmlControls.HtmlInputText Channel;
        protected global::System.Web.UI.HtmlControls.HtmlInputText Unit;
        protected global::System.Web.UI.HtmlControls.HtmlInputText Sort;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl StationName;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden StationSN;
        protected global::System.Web.UI.HtmlControls.HtmlButton btnSubmit;
        protected global::System.Web.UI.WebControls.Literal lit;
    }
}
