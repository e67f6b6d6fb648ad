/*
 * Holds one pen of a historical trend group: channel, colour string, description, unit, pen width,
 * value range and digCount. The constructor's width 1, range 0 to 100 and digCount 0 stay unless
 * the XML loader sets them.
 */
namespace WebScada
{
    public class HisTreand
    {
        public HisTreand()
        {
            penWidth = 1;
            rangeMax = 100;
            rangeMin = 0;
            digCount = 0;
        }
        public string channelName { get; set; }
        public string penColor { get; set; }
        public string description { get; set; }
        public string unit { get; set; }
        public int penWidth { get; set; }
        public double rangeMax { get; set; }
        public double rangeMin { get; set; }

        public int digCount { get; set; }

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

        /// <summary>
        /// Read-only alias of penColor.
        /// </summary>
        public string Color
        {
            get { return penColor; }
        }
    }
}
