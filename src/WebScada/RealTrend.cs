/*
 * Holds one pen of a real-time trend group: channel name, colour string, width and value range.
 * The constructor's width 1 and range 0 to 100 stay until the XML loader sets them.
 */
namespace WebScada
{
    public class RealTrend
    {
        public RealTrend()
        {
            penWidth = 1;
            rangeMax = 100;
            rangeMin = 0;
        }
        public string channelName { get; set; }
        public string penColor { get; set; }
        public int penWidth { get; set; }
        public double rangeMax { get; set; }
        public double rangeMin { get; set; }

        public override string ToString()
        {
            if (channelName == "")
            {
                return "未设置";
            }
            else
            {
                return channelName;
            }
        }
    }
}
