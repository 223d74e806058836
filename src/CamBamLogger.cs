using System;





using CamBam;
namespace LaserDotter
{
    /// <summary>
    /// Sends every Logger call to the CamBam message log through the matching
    /// ThisApplication.AddLogMessage overload, passing level, format and arguments on unchanged.
    /// </summary>
    class CamBamLogger : Logger
    {
        /** Simple method to log a message */
        public void Log(String msg)
        {
            ThisApplication.AddLogMessage(msg);
        }
        /** Simple method to log a message with a level and message  */
        public void Log(int level, String msg)
        {
            ThisApplication.AddLogMessage(level, msg);
        }
        /** Simple method to log a message with variable form  */
        public void Log(String format, params Object[] vars)
        {
            ThisApplication.AddLogMessage(format, vars);
        }
        /** Simple method to log a message  with variable form and with a level*/
        public void Log(int level, String format, params Object[] vars)
        {
            ThisApplication.AddLogMessage(level, format, vars);
        }
    }
}
