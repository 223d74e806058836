/*
 * Holds the plugin's shared static settings: version text, log level numbers, millimetre defaults
 * for the operation's properties, the drawing-unit scale and a selection flag.
 */
using System;







namespace LaserDotter
{
    class Params
    {
        /** version */
        public static String Version = "1.2.0";
        public static String about = "LaserDotter plugin for CamBam";

        /*************************** Logger levels  *********************************/

        public static int ERROR = 0 ;

        public static int WARNING = 1;

        public static int INFO = 2;

        public static int DEBUG = 3;
        public static int TRACE = 4;
        public static int FINE = 5;
        public static int FINER = 6;
        /// <summary>
        /// Levels rise with detail. FINEST is used for serialization traces.
        /// </summary>
        public static int FINEST = 7;



        public const double DEFAULT_STEP_OVER = 1;

        public const double DEFAULT_TARGET_DEPTH = -0.1;

        public const double DEFAULT_LASER_WIDTH = 0.2;

        public const bool DEFAULT_DOT_MODE = false;

        /// <summary>
        /// Set by MOPLaserDotter.setUnits and shared by all instances.
        /// </summary>
        public static double unitsScale = 1;


        /****** other params ***********/

        public static string ToolTipText = "LaserDotter";

        /// <summary>
        /// Cleared when an unsupported entity is met. InsertMOP resets and checks it.
        /// </summary>
        public static bool validSelection = true;

        /* machine rapid default units per second */

        public static double machineRapid = 1000;

    }
}
