/*
 * Runs one loop thread that keeps the shared TCPQuery connected. While disconnected it tries to
 * connect and, on success, downloads users, real-time trend and historical trend configuration
 * into their managers, waiting a second after a failed try. While connected it sends pending alarm
 * acknowledgements, fetches real-time alarms and pauses half a second.
 */
using WebScada;
using System.Threading;



namespace WebScada
{
    public class QueryThread
    {
        /// <summary>
        /// volatile so the loop sees the flag that Stop sets from another thread.
        /// </summary>
        volatile bool exit;
        Thread readthread;
        public QueryThread()
        { 
        
        }

        ~QueryThread()
        {
            Stop();
        }


        public bool Start()
        {
            exit = false;
            readthread = null;

            // A new thread is foreground by default, so it keeps the process alive until Stop ends
            // the loop.
            readthread = new Thread(new ThreadStart(ThreadProc));
            readthread.Start();

            return true;
        }

        void ThreadProc()
        {
            Env.Current.Logger.LogInfo("TCPQuery", "TCPQuery启动更新");
            while (!exit)
            {
                // Each reconnect downloads all three configurations again; a null download leaves
                // that manager as it was.
                if (!Env.Current.Query.IsConnected)
                {
                    if (Env.Current.Query.ConnectServer(0))
                    {
                        // 下载用户信息
                        byte[] xmlbyte =  Env.Current.Query.GetXml("users");
                        if (xmlbyte != null)
                        {
                            Env.Current.UserManager.Load(xmlbyte);
                        }
                        // 下载实时监控配置
                        xmlbyte = Env.Current.Query.GetXml("realtrends");
                        if (xmlbyte != null)
                        {
                            Env.Current.RealTrendManager.Load(xmlbyte);
                        }
                        // 下载历史监控配置
                        xmlbyte = Env.Current.Query.GetXml("histrends");
                        if (xmlbyte != null)
                        {
                            Env.Current.HisTrendManager.Load(xmlbyte);
                        }
                    }
                    else
                    {
                        Thread.Sleep(1000);    
                    }
                }
                else
                {
                    // 报警确认
                    Env.Current.Query.AckAlarm();
                    // 读取实时报警
                    string ret = Env.Current.Query.GetRealAlarms();
                    // GetRealAlarms returns "" on no reply, a timeout or an error, and in that
                    // case the alarm list is left untouched.
                    if (!string.IsNullOrEmpty(ret))
                    {
                        Env.Current.AlarmManager.Update(ret);
                    }
                    
                    Thread.Sleep(500);
                }
              

            }


        }

        public void Stop()
        {
            if(readthread != null)
            {
                exit = true;
                // exit is checked only between rounds, and a round can wait on the network, hence
                // the 30 s grace before Abort.
                if (!readthread.Join(30000))//等待30秒
                {
                    readthread.Abort();
                }

                readthread = null;
            }
        }

        void Log(Logger.Severity level, string msg)
        {
            Env.Current.Logger.Log(level, "QueryThread", msg, 0);
        }






    }
}
