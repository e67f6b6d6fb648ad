/*
 * Map page code-behind whose static GetStationMap property serializes the station map list to JSON
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using webSCADA.DAL;

namespace webSCADA.CommonPage
{
    public partial class Map : Page
    {
        public static string GetStationMap
        {
            get
            {
                // Each read of the property queries the stations again.
                List<ArrayList> list = Station.GetStationMap();
                if (list == null)
                {
                    // The literal text null is itself valid JSON, so the property returns JSON in
                    // both branches.
                    return "null";
                }
                else
                {
                    JavaScriptSerializer sr = new JavaScriptSerializer();
                    return sr.Serialize(list);
                }
            }
        }
        protected Literal lit;
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
