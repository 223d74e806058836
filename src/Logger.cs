using System;





namespace LaserDotter
{ /** provides an interface to support logging
   * for eg the VS Output window etc.
   */

    interface Logger
    {

        /// <summary>
        /// Level arguments use the Params constants, from 0 = ERROR up to 7 = FINEST.
        /// </summary>
        void Log(String msg);

        void Log(int level, String msg);

        void Log(String format, params Object[] vars);

        void Log(int level, String format, params Object[] vars);



    }
}
