/*
 * Process-wide hub holding the single Env instance, the channel registry, and the managers for
 * alarms, users and trends. Initialize creates the instance once. When the StartScada setting is
 * on, it also starts the IO client and query thread and creates the shared TCP query. Deinitialize
 * stops them and drops the instance, after which Current and Instance return null. Channels are
 * indexed three ways: by full id, by short name and in insertion order. Tag writes go through
 * ioclient and are skipped when it was never created.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebScada
{
    public sealed class Env
    {
        /// <summary>
        /// Keys are "plugid.name", compared without regard to case.
        /// </summary>
        private Dictionary<String, BaseChannel> channels = new Dictionary<String, BaseChannel>(StringComparer.OrdinalIgnoreCase);
        private List<BaseChannel> lstchannels = new List<BaseChannel>();
        /// <summary>
        /// Holds the first channel registered under each bare name, compared without regard to
        /// case.
        /// </summary>
        private Dictionary<string, BaseChannel> shortnameschannels = new Dictionary<string, BaseChannel>(StringComparer.OrdinalIgnoreCase);
        private Logger logger;
        private AlarmManager alarmManager=new AlarmManager();
        private UserManager userManager = new UserManager();
        private HisTrendManager histrendManager = new HisTrendManager();
        private RealTrendManager realtrendManager = new RealTrendManager();
        private  IOClient ioclient;
        private  QueryThread querythread;
        private  TCPQuery tcpquery;
        private  SystemPlug sysplug;


        private static Env environmentInstance;
        public static Env Instance
        {
            get
            {
                return environmentInstance;
            }
        }
        /// <summary>
        /// Does nothing while an instance already exists. The logger is created before
        /// sysplug.Start runs.
        /// </summary>
        public static void Initialize()
        {
            if (environmentInstance == null)
            {
                environmentInstance= new Env();
                environmentInstance.sysplug = new SystemPlug();
                environmentInstance.logger = new Logger();
                environmentInstance.sysplug.Start();

                if (Properties.Settings.Default.StartScada)
                {
                    environmentInstance.ioclient = new IOClient();
                    environmentInstance.ioclient.Start();
                    // All connection parameters come from the application settings; this shared
                    // instance is created here but not started.
                    environmentInstance.tcpquery = new TCPQuery(Properties.Settings.Default.ioserverhost, Properties.Settings.Default.ioserveruser, Properties.Settings.Default.ioserverpassword, Properties.Settings.Default.CommunctionPort);
                    environmentInstance.querythread = new QueryThread();
                    environmentInstance.querythread.Start();
                }
            }
        }
        
        /// <summary>
        /// Builds a new connection on every call, separate from the shared Query; the caller owns
        /// it.
        /// </summary>
        public TCPQuery GetQuery()
        {
            return new TCPQuery(Properties.Settings.Default.ioserverhost, Properties.Settings.Default.ioserveruser, Properties.Settings.Default.ioserverpassword, Properties.Settings.Default.CommunctionPort);
        }
        public TCPQuery Query
        {
            get { return tcpquery; }
        }

        public AlarmManager AlarmManager
        {
            get { return alarmManager; }
        }
        public UserManager UserManager
        {
            get { return userManager; }
        }

        public HisTrendManager HisTrendManager
        {
            get { return histrendManager; }
        }

        public RealTrendManager RealTrendManager
        {
            get { return realtrendManager; }
        }
        /// <summary>
        /// The shared tcpquery is closed after its poll thread stops; the short-name and list
        /// collections are not cleared.
        /// </summary>
        public static void Deinitialize()
        {
            // The background parts are stopped before the shared TCP query is closed.
            if (environmentInstance != null)
            {
                environmentInstance.sysplug.Stop();
                environmentInstance.channels.Clear();
                if (environmentInstance.ioclient != null)
                {
                    environmentInstance.ioclient.Stop();
                }
                if (environmentInstance.querythread != null)
                {
                    environmentInstance.querythread.Stop();
                }
                if (environmentInstance.tcpquery != null)
                {
                    environmentInstance.tcpquery.Close();
                }
                environmentInstance = null;
            }
        }
        public bool ISIOServerRun
        {
            get
            {
                if (ioclient == null) return false;
                else
                {
                    return ioclient.Conntectd;
                }
            }
        }
        public bool ISTcpQueryRun
        {
            get
            {
                if (tcpquery == null) return false;
                else
                {
                    return tcpquery.IsConnected;
                }

            }
        }

        /// <summary>
        /// 获得当前实例
        /// </summary>
        public static  Env Current
        {
            get { return environmentInstance; }
        }

        #region "Channels"

        /// <summary>
        /// 通过名称(plugname.name)获得通道,对于系统名称将支持短名
        /// </summary>
        /// <param name="channelName"></param>
        /// <returns></returns>
        public BaseChannel GetChannel(String channelName)
        {
            BaseChannel outchannel = null;
            if (!String.IsNullOrEmpty(channelName))
            {
                if (channelName.Contains("."))
                {
                    if (channels.TryGetValue(channelName, out outchannel))
                    {
                        return outchannel;
                    }
                }
                else
                {
                    if (shortnameschannels.TryGetValue(channelName,out outchannel))
                    {
                        return outchannel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 向环境中添加通道
        /// </summary>
        /// <param name="channel"></param>
        public void AddChannel(BaseChannel channel)
        {
            if (!channels.ContainsKey(channel.FullId))
            {
                channels.Add(channel.FullId, channel);
                lstchannels.Add(channel);
                if (!shortnameschannels.ContainsKey(channel.Name))
                {
                    shortnameschannels.Add(channel.Name, channel);
                }
 
            }
        }
        /// <summary>
        /// The alarm manager and the running IO parts are left as they are.
        /// </summary>
        public void ClearProject()
        {
            channels.Clear();
            lstchannels.Clear();
            shortnameschannels.Clear();
            userManager.Clear();
            realtrendManager.Clear();
            histrendManager.Clear();
        }
        /// <summary>
        /// 获得所有的通道
        /// </summary>
        /// <returns></returns>
        public BaseChannel[] Channels
        {
            get
            {
                return lstchannels.ToArray();
            }
        }
        public List<BaseChannel> ListChannels
        {
            get
            {
                return  lstchannels;
            }
        }
        #endregion

        #region "Debug"
        public Logger Logger
        {
            get
            {
                return logger;
            }
            set
            {
                logger = value;
            }
        }
        #endregion
        #region "WriteToPlug"
        /// <summary>
        /// 设置某个标记
        /// </summary>
        /// <param name="tagname"></param>
        /// <param name="tagvalue"></param>
        public void SetTagValue(String tagname, String tagvalue)
        {
            if (ioclient != null)
            {
                ioclient.WriteValue("write", tagname, tagvalue);
            }
        }
        /// <summary>
        /// 设置某个标记
        /// </summary>
        /// <param name="tagname"></param>
        /// <param name="tagvalue"></param>
        public void AddTagValue(String tagname, String tagvalue)
        {
            if (ioclient != null)
            {
                ioclient.WriteValue("add", tagname, tagvalue);
            }
        }
        /// <summary>
        /// Sends the "toogle" command with an empty value.
        /// </summary>
        public void ToogleTagValue(String tagname)
        {
            if (ioclient != null)
            {
                ioclient.WriteValue("toogle", tagname, "");
            }
        }
        #endregion
    }
}
