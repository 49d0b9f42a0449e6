/*
 * Holds shared constants for script IDs, ports, folders and time tolerances, plus a parameterless
 * delegate and the ISeed interface, which reports the highest ID in use.
 */
using System;
using System.Xml.Serialization;


namespace SelriRix.Share
{
    public class Share
    {
        public static int POWERPOLICY_BASE_ID = 30;
        /// <summary>
        /// ScriptList.GetMaxID never returns less than this value, even when the list is empty or
        /// holds only lower IDs.
        /// </summary>
        public const int CLIENT_SCRIPTID_START = 1000;
        public const string AUTO_SAVE_FOLDER = "SelriRix AutoSave";
        public const int DEFAULT_WOL_PORT = 9;
        public const Double TIME_TOLERANCE_FROM = -5;
        public const Double TIME_TOLERANCE_TO = 2.5;
        public const int POWERSHELL_SCRIPT = 0;
        public const int POWERPOLICY_SCRIPT = 2;
    }

    // Async method with no parameters
    public delegate void AsyncMethodInvoker();

    // seeder interface
    public interface ISeed
    {
        int GetMaxID();
    }
}
