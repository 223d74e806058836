// Stand-in for the CamBam host program (not the real program): its application object and text
// translation, as LaserDotter calls them.
using System;
using System.Windows.Forms;

namespace CamBam
{
    public static class ThisApplication
    {
        public static Form TopWindow;

        // The message log: one line on standard output per message. The level is not filtered.
        public static void AddLogMessage(string message)
        {
            Console.WriteLine(message);
        }

        public static void AddLogMessage(int level, string message)
        {
            Console.WriteLine(message);
        }

        public static void AddLogMessage(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static void AddLogMessage(int level, string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static void MsgBox(string message)
        {
            MessageBox.Show(message);
        }

        public static void HandleException(Exception ex)
        {
            AddLogMessage(ex.ToString());
        }
    }
}

namespace CamBam.Util
{
    public static class TextTranslation
    {
        // No translations: the text comes back unchanged.
        public static string Translate(string text)
        {
            return text;
        }
    }
}
