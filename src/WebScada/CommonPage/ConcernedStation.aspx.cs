/*
 * Lists the signed-in user's followed stations. It decrypts the forms-auth cookie, takes the user
 * ID from the ticket's UserData and binds ds to the stations returned for that ID. With no cookie
 * or a null ticket nothing is bound.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using webSCADA.BLL;
using webSCADA.DAL;

namespace webSCADA.CommonPage
{
    public partial class ConcernedStation : Page
    {
        protected DataList ds;
        protected Literal litmsg;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string authCookieName = FormsAuthentication.FormsCookieName;
                HttpCookie authCookie = Request.Cookies[authCookieName];
                if (authCookie != null)
                {
                    FormsAuthenticationTicket authTicket = FormsAuthentication.Decrypt(authCookie.Value);
                    if (authTicket != null)
                    {
                        string userData = authTicket.UserData;

                        // UserData is split on NUL characters and must begin with a numeric user
                        // ID; otherwise int.Parse throws and the error appears in litmsg.
                        string[] datas = userData.Split('\0');
                        int userID = int.Parse(datas[0]);

                        ds.DataSource = DAL.ConcernedStation.GetsByUserID(userID);
                        ds.DataBind();
                    }
                }
            }
            catch (Exception ex)
            {
                litmsg.Text = Common.GetErrorMessage(ex);
            }

        }
    }
}
