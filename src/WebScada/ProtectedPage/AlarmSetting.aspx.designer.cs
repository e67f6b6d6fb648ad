namespace webSCADA.ProtectedPage
{
    public partial class AlarmSetting
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl caption;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden SensorID;

        protected global::System.Web.UI.HtmlControls.HtmlInputText AlarmName;

        protected global::System.Web.UI.HtmlControls.HtmlSelect AlarmType;

        protected global::System.Web.UI.HtmlControls.HtmlInputText LitmitValue;

        protected global::System.Web.UI.HtmlControls.HtmlButton btnSubmit;

        protected global::System.Web.UI.WebControls.Literal lit;
    }
}
