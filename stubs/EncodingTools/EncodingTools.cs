// Stand-in for href.Utils.EncodingTools (not served by any package registry): detects the
// encoding of a byte buffer by handing on to the UTF.Unknown package.
using System.Text;
using UtfUnknown;

namespace href.Utils
{
    public static class EncodingTools
    {
        public static Encoding DetectInputCodepage(byte[] input)
        {
            var result = CharsetDetector.DetectFromBytes(input);
            return result.Detected?.Encoding ?? Encoding.Default;
        }
    }
}
