/*
 * Queries WMI for manufacturer and model on each call, returning trimmed strings and logging
 * instead of throwing when the query fails.
 */
using System;
using System.Management;
using System.Reflection;
using log4net;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// Reads the make and model of this computer through WMI (Win32_ComputerSystem).
    /// </summary>
    public class ComputerInfo
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ComputerInfo()
        {
        }

        /// <summary>
        /// Where WMI is not available both values are empty.
        /// </summary>
        public void GetComputerInfo(out string manufacturer, out string model)
        {
            // Set before the query so both out values hold empty strings if it throws or returns
            // no rows.
            manufacturer = string.Empty;
            model = string.Empty;

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    // If several rows come back, the last row's values win.
                    foreach (ManagementBaseObject computer in searcher.Get())
                    {
                        // Convert.ToString turns a null property into an empty string, so Trim
                        // does not throw.
                        manufacturer = Convert.ToString(computer["Manufacturer"]).Trim();
                        model = Convert.ToString(computer["Model"]).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                log.WarnFormat("Computer manufacturer and model not read: {0}", ex.Message);
            }
        }
    }
}
