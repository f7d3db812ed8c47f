// Stand-in for pathnetdyblh.mdpdf, the maker's report renderer and printer, which is not part of
// this project and cannot be had here. Nothing is rendered or printed: each print job is appended
// as one line (time, method, arguments) to print-jobs.txt in the program's folder.
using System;
using System.IO;

namespace pathnetdyblh
{
    public class mdpdf
    {
        public void printblh(string blh, string s, string bglx, string bgxh)
        {
            record("printblh", blh, s, bglx, bgxh);
        }

        public void printtsdy(string blh, string template, string s1, string s2)
        {
            record("printtsdy", blh, template, s1, s2);
        }

        private static void record(string method, params string[] args)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "print-jobs.txt"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + method + "\t" + string.Join("\t", args) + Environment.NewLine);
        }
    }
}
