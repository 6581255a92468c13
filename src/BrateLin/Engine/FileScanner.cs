// Stand-in: this class takes the place of the six detection engines, which this build does not
// hold. It knows one signature only, the EICAR anti-virus test file.
using System;
using System.IO;
using System.Text;

namespace BrateLin.Engine
{
    /// <summary>
    /// Gives a file its <see cref="ScanVerdict"/>: Infected when it holds the EICAR test
    /// signature, Error when it can't be read, else Clean.
    /// </summary>
    public static class FileScanner
    {
        private static readonly byte[] Eicar = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");

        /// <summary>Scans one file.</summary>
        public static ScanVerdict Scan(string path)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The tail of each block is carried into the next, so a signature that
                    // straddles two reads is still found.
                    byte[] buf = new byte[1 << 16];
                    int kept = 0, read;
                    while ((read = fs.Read(buf, kept, buf.Length - kept)) > 0)
                    {
                        int len = kept + read;
                        if (buf.AsSpan(0, len).IndexOf(Eicar) >= 0) return ScanVerdict.Infected;
                        kept = Math.Min(len, Eicar.Length - 1);
                        Buffer.BlockCopy(buf, len - kept, buf, 0, kept);
                    }
                }
                return ScanVerdict.Clean;
            }
            catch (Exception)
            {
                return ScanVerdict.Error;
            }
        }
    }
}
