/*
 * Reads and writes keys of one ini file through the Windows profile-string calls. The file path is
 * fixed when the object is built. Integer reads fall back to the given default when the text does
 * not parse.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace renrabex
{
    /// <summary>
    /// 读写 ini 配置文件（sz.ini），经 kernel32 的 GetPrivateProfileString/WritePrivateProfileString
    /// </summary>
    public class IniFiles
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        private string FileName;

        public IniFiles(string AFileName)
        {
            FileName = AFileName;
        }

        public string ReadString(string Section, string Ident, string Default)
        {
            StringBuilder Buffer = new StringBuilder(255);
            // The buffer holds 255 characters, counting the terminator, so a longer value comes
            // back cut short.
            GetPrivateProfileString(Section, Ident, Default, Buffer, 255, FileName);
            return Buffer.ToString();
        }

        public int ReadInteger(string Section, string Ident, int Default)
        {
            // The default goes in as text, so a missing key gives that text back. Any stray NUL
            // characters are removed before parsing.
            string intStr = ReadString(Section, Ident, Convert.ToString(Default)).Replace("\0", "");
            try
            {
                return Convert.ToInt32(intStr);
            }
            catch
            {
                // Text that does not parse or does not fit an int, such as "12a" or "", gives
                // Default instead of throwing.
                return Default;
            }
        }

        public void WriteString(string Section, string Ident, string Value)
        {
            WritePrivateProfileString(Section, Ident, Value, FileName);
        }
    }
}
