/*
 * Turns an integer colour into a '#' plus six hex digits taken from BitConverter bytes 2, 1 and 0.
 * For example, 16744448 (0xFF8000) gives "#FF8000" on little-endian hardware.
 */
using System;
using System.Text;

namespace WebScada
{
    public class ColorHelper
    {
        public static string ColorFromInt32(int int32)
        {
            byte[] buf = BitConverter.GetBytes(int32);

            if (buf[3] == 0)
            {
                buf[3] = 255;
            }

            string strColor = "#{0}{1}{2}";
            return string.Format(strColor, buf[2].ToString("X2"),
                 buf[1].ToString("X2"),
                 buf[0].ToString("X2"));
        }
    }
}
