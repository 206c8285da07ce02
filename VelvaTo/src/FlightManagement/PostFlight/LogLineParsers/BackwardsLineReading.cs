/*
 * Moves a FileStream backwards byte by byte so a caller can read a log file from its end. Both
 * methods swallow every exception. Each compares a single byte, decoded with Encoding.Default,
 * against '\n' or '\r'.
 */
using System;
using System.IO;
using System.Text;

namespace VelvaTo.FlightManagement.PostFlight.LogLineParsers
{
    public static class BackwardsLineReading
    {
        /// <summary>
        /// Leaves the position just after the last byte that is not part of a trailing line break.
        /// For "ab\r\n" (length 4), the read at 3 is '\n', the read at 2 is '\r', and the final
        /// position is 2. For "ab\n" it also ends at 2, and with no trailing '\n' it ends at the
        /// file length. On an empty file the first Seek throws and the position is unchanged.
        /// </summary>
        public static void SkipTrailingCRLF(FileStream fileStream)
        {
            try {
                fileStream.Seek(-1, SeekOrigin.End);
                byte[] bytes = new byte[1];
                fileStream.Read(bytes, 0, 1);
                if (Encoding.Default.GetString(bytes) != "\n")
                    return;
                
                fileStream.Seek(-2, SeekOrigin.Current);
                fileStream.Read(bytes, 0, 1);
                if (Encoding.Default.GetString(bytes) != "\r")
                    return;

                fileStream.Seek(-1, SeekOrigin.Current);
            } catch(Exception){}
        }

        /// <summary>
        /// Steps back from the current position until it reads a '\n', then returns true with the
        /// position just after it, at the start of the following line. For "ab\ncd" from position
        /// 5, it reads 'd', then 'c', then '\n', and stops at 3. Called again at 3, it reads that
        /// same '\n' first and returns true without moving. It returns false at position 0, or
        /// after reading byte 0 without finding a '\n'.
        /// </summary>
        public static bool SeekBackwardsUntilCRLF(FileStream stream)
        {
            try {
                if (stream.Position < 1)
                    return false;

                stream.Seek(-1, SeekOrigin.Current); // move until \n

                byte[] bytes = new byte[1];
                while (stream.Read(bytes, 0, 1) == 1) {

                    if (Encoding.Default.GetString(bytes) == "\n")
                        return true;

                    if (stream.Position < 2)
                        return false; // reached start of no previous line

                    stream.Seek(-2, SeekOrigin.Current); // go on to the previous character
                }
            } catch (Exception){}
            return false;
        }
    }
}
