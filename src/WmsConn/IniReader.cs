/*
 * Reads and writes one INI file through the kernel32 profile functions, with the path fixed at
 * construction and passed on every call. Reads pass an empty default, so a missing section or key
 * yields an empty result.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;

namespace WmsConn
{
    public class IniReader
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32.dll")]
        public static extern int GetPrivateProfileStringA(string section, string key, string def, Byte[] retVal, int size, string filePath);
        private string path;
        /// <summary>
        /// 构造方法
        /// </summary>
        public IniReader(string filepath)
        {
            this.path = filepath;
        }
        public string GetValue(string section, string key)
        {
            // A value longer than 254 characters is cut off, because the 255-character buffer
            // includes the terminating null.
            StringBuilder builder = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", builder, 255, this.path);
            return builder.ToString();
        }

        public ArrayList ReadKeys(string sectionName)
        {
            Byte[] buf = new Byte[5120];

            // A null key asks for every key name in the section, written as null-terminated
            // strings back to back; len is the count of bytes copied.
            int len = GetPrivateProfileStringA(sectionName, null, "", buf, buf.GetUpperBound(0), path);

            ArrayList keys = new ArrayList();

            if (len > 0)
            {

                int j = 0; int i = 0;

                for (i = 0; i < len; i++)
                {
                    if (buf[i] == 0x00)
                    {
                        // Each null byte ends one name, which is decoded with the system's default
                        // code page; j marks where the next name starts.
                        string key = Encoding.Default.GetString(buf, j, (i - j)).Trim();
                        j = i + 1;
                        if (key != "")
                            keys.Add(key);
                    }
                }
            }
            return keys;
        }

        public void SetValue(string section, string key, string value)
        {
            // Creates the section or key when it is absent.
            IniReader.WritePrivateProfileString(section, key, value, path);
        }



    }
}
