/*
 * Application lifecycle hooks for the site. Startup initializes the environment, calls Create for
 * an administrator account and initializes districts, and shutdown deinitializes the environment.
 * Before each request, a few entry paths are gated by a license file: its decrypted content must
 * name this machine's processor and a station limit, and a failing check writes a short HTML
 * message and ends the request. Authentication rebuilds the user's principal from the Forms
 * cookie, reading the role that the login page packed into the ticket's user data.
 */
using System;
using System.Linq;
using System.Web;
using System.Text;
using System.Web.Security;
using System.Security.Principal;
using System.Threading;
using webSCADA.BLL;
using webSCADA.DAL;
using System.IO;

namespace webSCADA
{
    /// <summary>
    /// 应用程序
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// 程序启动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_Start(object sender, EventArgs e)
        {
            // Env.Initialize runs before the account and district setup, and Application_End pairs
            // it with Env.Deinitialize.
            WebScada.Env.Initialize();

            //初始化数据库管理员帐号
            User user = new User()
            {
                Name = "管理员",
                LoginName = "admin",
                Role = "Administrator", // 数据库管理员权限
                Password = System.Configuration.ConfigurationManager.AppSettings["adminPassword"]
            };
            // Create is called on every application start, with the password taken from the
            // adminPassword app setting.
            user.Create();

            District.Init();
        }

        /// <summary>
        /// 会话开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Session_Start(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 输出html代码作为响应
        /// </summary>
        /// <param name="message"></param>
        private void OutHTML(string message)
        {
            HttpContext.Current.Response.ContentType = "text/html;charset=utf-8";
            HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;
            HttpContext.Current.Response.Write(message);
            // Response.End ends the request here, so the page or handler behind the checked path
            // does not run.
            HttpContext.Current.Response.End();
        }

        /// <summary>
        /// 授权验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            string currUri = HttpContext.Current.Request.Url.AbsolutePath;
            string registerFile = HttpContext.Current.Server.MapPath("~/App.Sett");
            // Paths are compared with AbsolutePath exactly and case-sensitively. The Station
            // handler must stay last, because checkUris.Last() below identifies it.
            string[] checkUris = new string[] 
            { 
                "/",
                "/default.aspx", 
                "/CommonPage/default.aspx", 
                "/ProtectedPage/Handler/Station.ashx" 
            };

            if (checkUris.Contains(currUri))
            {
                // A missing license file blocks only these paths; other URLs are served without
                // any license check.
                if (!File.Exists(registerFile))
                {
                    //不存在则返回消息
                    OutHTML("未取得授权");
                }
                else
                {
                    //存在则解码
                    string encrypt = File.ReadAllText(registerFile);
                    bool result;
                    string decrypt = Common.DecryptDES(encrypt, out result);
                    if (!result)
                    {
                        // DecryptDES signals failure through its out flag, which is checked before
                        // the decrypted text is used.
                        OutHTML("读取授权失败");
                        return;
                    }

                    // The decrypted text must split on a null character into exactly two parts:
                    // the station limit and a processor id.
                    string[] decryptArr = decrypt.Split('\0');
                    if (decryptArr.Length != 2)
                    {
                        OutHTML("授权错误");
                        return;
                    }

                    string count = decryptArr[0];
                    string processorId = decryptArr[1];

                    int countNumber;
                    if (!int.TryParse(count, out countNumber))
                    {
                        OutHTML("不合法的授权");
                        return;
                    }

                    string currProcessorId = Common.GetProcessorId();
                    // The license binds to one machine: the stored id must equal the current
                    // processor id exactly.
                    if (currProcessorId != processorId)
                    {
                        OutHTML("非法授权");
                        return;
                    }

                    int stationCount = Station.GetStationCount();

                    // A count of -1 means no station limit, which skips both count checks.
                    if (countNumber != -1) // 不是无限制测站数
                    {
                        // With a limit of 10 and ten existing stations, pages still load because
                        // 10 > 10 is false. A Station handler request whose action header is
                        // Create is refused, because 11 would exceed the limit.
                        if (stationCount > countNumber)
                        {
                            OutHTML("超出授权范围");
                            return;
                        }
                        else if (currUri == checkUris.Last())
                        {
                            // 对站点的访问
                            if (HttpContext.Current.Request.Headers.Get("action") == "Create")
                            {
                                //操作创建站点，则会检测站点的数量是不是达到授权范围上限
                                if (stationCount + 1 > countNumber)
                                {
                                    OutHTML("超出授权范围限制");
                                    return;
                                }
                            }
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 验证请求，检验合法性(HttpModule中的认证)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            //从Cookie中取出 Forms验证生成的票据参数名
            string cookieName = FormsAuthentication.FormsCookieName;

            //从Context中取出验证cookie
            HttpCookie authCookie = Context.Request.Cookies[cookieName];

            //如果是空的
            if (null == authCookie)
            {
                //没有登录相关信息
            }
            else
            {
                //从Cookie转化货物FormsAuthenticationTicket对象
                FormsAuthenticationTicket authTicket = null;

                // A cookie that fails to decrypt, or a null ticket, leaves the request
                // unauthenticated and sets no principal. The user data is expected as UserID, a
                // null character, then Role, as written at login; only the role is passed to the
                // principal.
                try
                {
                    //将Forms身份验证的票据数据进行解密
                    authTicket = FormsAuthentication.Decrypt(authCookie.Value);
                }
                catch (Exception)
                {
                    return;
                }

                //判断是否是有效票据
                if (null == authTicket)
                {
                    //该票据无效!!!
                    return;
                }

                //选取票据数据的最后一段
                //权限
                string[] roleNames = new string[] { authTicket.UserData.Split('\0')[1] };

                //身份对象
                FormsIdentity oIdentity = new FormsIdentity(authTicket);

                //自定义主体
                CustomPrincipal oPrincipal = new CustomPrincipal(oIdentity, roleNames);

                //将主体对象设置当前上下文用户对象中
                HttpContext.Current.User = oPrincipal;

                //也得将主体对象设置到当前线程用户中，有时在线程处理任务时会用到这个
                Thread.CurrentPrincipal = oPrincipal;

            }
        }

        /// <summary>
        /// 程序出错
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_Error(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 会话结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Session_End(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 程序结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_End(object sender, EventArgs e)
        {
            WebScada.Env.Deinitialize();
        }
    }
}
