/*
 * Plain settings record whose fields BaseChannel's constructor copies into a new channel.
 */
using System;

namespace WebScada
{
    public class BaseChannelInfo
    {
        /// <summary>
        /// 标记名
        /// </summary>
         public string name;
         /// <summary>
        /// 插件ID
        /// </summary>
         public string plugid = "";
         /// <summary>
         /// 工程单位
         /// </summary>
         public string unit = "";

         public bool readOnly;
         public bool writeOnly;
         public double rangeMax;
         public double rangeMin;
         /// <summary>
         /// 描述
         /// </summary>
         public string description = "";
         public int level;
         public double deadzone;
         /// <summary>
         /// Together with defValue it decides the channel's default value; a null type leaves the
         /// default null.
         /// </summary>
         public Type dataType;
         public string defValue;

         public int interval;
         public int digcount;
         public bool enableStore;
         public string strarea="";
         public int area;
    }
}
