/*
 * A string counts as a camera serial only when it has exactly eight characters, two letters
 * followed by six digits. IsMultiHead applies the same test.
 */
using System.Runtime.CompilerServices;
using CaptureEngine.Contract;
using EngineUtils;

namespace AppEngine
{
    internal static class SerialNumberAnalyzer
    {
        public static bool IsMultiHead(this string s) => IsCameraSerial(s);

        public static bool IsCameraSerial(this string s)
        {
            if (string.IsNullOrEmpty(s)) return false;

            // char.IsLetter and char.IsDigit accept Unicode letters and digits, not only ASCII
            // ones.
            if (s.Length != 8 || !char.IsLetter(s[0]) || !char.IsLetter(s[1])) return false;
            
            return char.IsDigit(s[2]) && char.IsDigit(s[3]) && char.IsDigit(s[4])
                                      && char.IsDigit(s[5]) && char.IsDigit(s[6]) && char.IsDigit(s[7]);
        }
    }
}
