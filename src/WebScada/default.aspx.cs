/*
 * Login page. The button handler checks both fields against the user name pattern and validates
 * the credentials. It then issues a Forms authentication cookie whose ticket carries the user's id
 * and role, and redirects to the return URL. Global's AuthenticateRequest later reads the role
 * back from that ticket.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using webSCADA.DAL;
using webSCADA.BLL;
using System.Web.Security;

namespace webSCADA
{
    /// <summary>
    /// 首页
    /// </summary>
    public partial class _default : Page
    {


        protected void Page_Load(object sender, EventArgs e)
        {

        }


        protected void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                string loginName = this.LoginName.Value;
                string password = this.Password.Value;

                // Empty fields clear the message and stop without any other feedback.
                if (string.IsNullOrWhiteSpace(loginName) || string.IsNullOrWhiteSpace(password))
                {
                    lblmsg.Text = string.Empty;
                    return;
                }
                else if (!DAL.User.Pattern.IsMatch(loginName))
                {
                    lblmsg.Text = string.Format("帐号{0}", DAL.User.PatternInfo);
                    return;
                }

                // The password must satisfy the same pattern as the login name.
                if (!DAL.User.Pattern.IsMatch(password))
                {
                    lblmsg.Text = string.Format("密码{0}", DAL.User.PatternInfo);
                    return;
                }

                if (DAL.User.ValidateUser(loginName, password))
                {
                    User user = DAL.User.GetByLoginName(loginName);
                    // Valid credentials with no matching account record show a separate message
                    // instead of signing in. The ticket user data is UserID, a null character,
                    // then Role. AuthenticateRequest takes the part after the first null as the
                    // role, so this order must not change. The ticket from GetAuthCookie is
                    // decrypted only to copy its name, dates and persistence into a new ticket
                    // carrying that user data, which is then encrypted into the same cookie.
                    if (user != null)
                    {

                        //创建自定义票据
                        string customTicket = string.Format("{0}\0{1}", user.UserID, user.Role);

                        //创建一个Forms验证cookie
                        HttpCookie authCookie = FormsAuthentication.GetAuthCookie(loginName, RememberMe.Checked);

                        //利用验证cookie，组合得到一份Forms验证票据
                        FormsAuthenticationTicket originTicket = FormsAuthentication.Decrypt(authCookie.Value);

                        //用组合得到的验证票据，组合得到一份新的Forms验证票据
                        //新的Forms验证票据与老票据对比，只是UserData中存了我们自定义的票据
                        FormsAuthenticationTicket newTicket = new FormsAuthenticationTicket(originTicket.Version,
                                                                    originTicket.Name,
                                                                    originTicket.IssueDate,
                                                                    originTicket.Expiration,
                                                                    originTicket.IsPersistent,
                                                                    customTicket);

                        //将新的Forms票据加密，存入验证cookie
                        authCookie.Value = FormsAuthentication.Encrypt(newTicket);

                        //将加入用户数据后的cookie写入response，返回给浏览器
                        Response.Cookies.Add(authCookie);

                        //获取跳转路径
                        string returnUrl = FormsAuthentication.GetRedirectUrl(loginName, RememberMe.Checked);

                        //自行跳转
                        Response.Redirect(returnUrl);
                    }
                    else
                    {
                        lblmsg.Text = "无法找到该帐号";
                    }
                }
                else
                {
                    // Failed validation gives one message, without saying whether the name or the
                    // password was wrong.
                    lblmsg.Text = "错误的用户名或密码";
                }
            }
            catch (Exception ex)
            {
                lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
