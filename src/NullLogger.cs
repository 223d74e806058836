using System;





using CamBam;
namespace LaserDotter
{
    /// <summary>
    /// A Logger that throws every message away. Pass it to SetLogger to silence one operation
    /// without changing any call site.
    /// </summary>
    class NullLogger : Logger
    {
        /** Simple method to log a message */
        public void Log(String msg)
        {
        }
        /** Simple method to log a message with a level and message  */
        public void Log(int level, String msg)
        {
        }
        /** Simple method to log a message with variable form  */
        public void Log(String format, params Object[] vars)
        {
        }
        /** Simple method to log a message  with variable form and with a level*/
        public void Log(int level, String format, params Object[] vars)
        {
        }
    }
}
