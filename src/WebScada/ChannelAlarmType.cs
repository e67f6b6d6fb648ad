namespace WebScada
{
    /// <summary>
    /// 频道值报警类型
    /// </summary>
    public enum ChannelAlarmType
    {
        /// <summary>
        /// 无报警
        /// </summary>
        NoAlarm = 0,
        /// <summary>
        /// 模拟量报警
        /// </summary>
        AnalogAlarm = 1,
        /// <summary>
        /// 开关量报警当开关量关闭时发出报警
        /// </summary>
        OnAlarm = 2,
        /// <summary>
        /// 开关量报警当开关量开启时发出报警
        /// </summary>
        OffAlarm = 3,
        /// <summary>
        /// 文字变量发生变化时进行报警
        /// </summary>
        ChangeAlarm = 4
    }
}
