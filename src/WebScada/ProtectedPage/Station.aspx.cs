/*
 * Switches the station form to edit mode when StationID in the query string matches a stored
 * station, copying its fields into the inputs; otherwise the default create form stays, and
 * exceptions appear in lit.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using webSCADA.BLL;
using webSCADA.DAL;

namespace webSCADA.ProtectedPage
{
    /// <summary>
    /// 编辑站点
    /// </summary>
    public partial class Station : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (int.TryParse(Request.QueryString.Get("StationID"), out int stationID))
                {
                    var model = DAL.Station.GetByStationID(stationID);
                    if (model != null)
                    {
                        btnSubmit.InnerText = caption.InnerText = "修改站点";
                        btnSubmit.Attributes.Add("accesskey", "Update");
                        // Enabled only here because browsers do not submit disabled inputs, so the
                        // ID is sent back only when editing.
                        StationID.Disabled = false;
                        StationID.Value = model.StationID.ToString();
                        StationSN.Value = model.StationSN.ToString();
                        StationName.Value = global::System.Web.HttpUtility.HtmlDecode(model.StationName);
                        // FindByValue returns null when the stored equipment name is not one of
                        // the select's options; then no option is marked selected.
                        ListItem li = EquipmentName.Items.FindByValue(model.EquipmentName);
                        if (li != null) li.Selected = true;
                        PostInterval.Value = model.PostInterval.ToString();
                        CollectInterval.Value = model.CollectInterval.ToString();
                        DistrictName.InnerText = global::System.Web.HttpUtility.HtmlDecode(model.DistrictName);
                        DistrictID.Value = model.DistrictID.ToString();
                        // ToString formats these numbers with the current thread culture.
                        Longitude.Value = model.Longitude.ToString();
                        Latitude.Value = model.Latitude.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                this.lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
