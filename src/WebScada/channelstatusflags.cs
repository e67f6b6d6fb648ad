namespace WebScada
{
    /// <summary>
    /// Status codes from the server are cast directly to this enum, so the numbers must match the
    /// server's codes.
    /// </summary>
    public enum ChannelStatusFlags
    {
        /// <summary>
        /// 未定义
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 良好
        /// </summary>
        Good = 1,
        /// <summary>
        /// 坏点
        /// </summary>
        Bad = 2,
        /// <summary>
        /// 不存在
        /// </summary>
        NotUsed = 65535
    }
}
