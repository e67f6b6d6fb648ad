/*
 * Builds the user form: the role select is filled from Common.Roles, and if UserID in the query
 * string matches a stored user the form switches to edit mode with that user's data; exceptions go
 * to lit.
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
    /// 编辑用户信息
    /// </summary>
    public partial class User : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                this.Role.DataSource = Common.Roles;
                // Binding comes before the lookup below, since FindByValue can only select an
                // option that already exists.
                this.Role.DataBind();
                if (int.TryParse(Request.QueryString.Get("UserID"), out int userID))
                {
                    DAL.User model = DAL.User.GetByUserID(userID);
                    if (model != null)
                    {
                        btnSubmit.InnerText = caption.InnerText = "修改用户信息";
                        btnSubmit.Attributes.Add("accesskey", "Update");
                        this.UserID.Disabled = false;
                        this.UserID.Value = model.UserID.ToString();
                        this.Name.Value = global::System.Web.HttpUtility.HtmlDecode(model.Name);
                        this.LoginName.Value = global::System.Web.HttpUtility.HtmlDecode(model.LoginName);
                        // The login name is shown but disabled, so it is not posted; the update
                        // path in the user handler does not read it.
                        this.LoginName.Disabled = true;
                        ListItem li = Role.Items.FindByValue(model.Role);
                        if (li != null) li.Selected = true;
                        this.prompt.InnerText = "不需要修改密码时，请保持空白。";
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
