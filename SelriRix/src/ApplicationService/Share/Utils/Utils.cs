/*
 * Set operations over int and string lists (difference, distinct values, intersection) copy LINQ
 * results into new lists and log failures instead of throwing. A separate method maps an
 * OperatingSystem value to a readable Windows name. The list methods are independent of each other
 * and share only the static logger. Each builds a fresh result list, but some early exits hand
 * back the caller's own list, so a result is not always a new instance. No state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using log4net;

namespace SelriRix.ApplicationService.Share.Utils
{
    public class Utils
    {
        // Logger
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 1-dim List Except
        /// </summary>
        public static List<int> ListDifference(List<int> first, List<int> second)
        {
            // The result starts empty, so any exception caught below ends with an empty list being
            // returned. For example, a null first with a non-null second makes Except throw.
            var listOfResults = new List<int>();
            try
            {
                // An empty first list is returned as the same instance, not a copy. A null second
                // list also returns first unchanged, so the result is null when both inputs are
                // null.
                if (first != null && first.Count == 0)
                    return first;
                if (second == null)
                    return first;

                // Except keeps first's order but drops duplicates: first {1,2,2,3} with second {2}
                // gives {1,3}.
                var exceptList = first.Except(second);
                foreach (int ID in exceptList)
                {
                    listOfResults.Add(ID);
                }
            }

            catch (Exception ex)
            {
                log.ErrorFormat("Error returning ListDifference: {0}", ex.ToString());
            }

            return listOfResults;
        }

        /// <summary>
        /// 1-dim List Except
        /// </summary>
        public static List<string> ListDifference(List<string> first, List<string> second)
        {
            var listOfResults = new List<string>();
            try
            {
                // The rules match the int overload. Strings compare by default ordinal,
                // case-sensitive equality, so "A" and "a" count as different.
                if (first != null && first.Count == 0)
                    return first;
                if (second == null)
                    return first;

                var exceptList = first.Except(second);
                foreach (string ID in exceptList)
                {
                    listOfResults.Add(ID);
                }
            }

            catch (Exception ex)
            {
                log.ErrorFormat("Error returning ListDifference: {0}", ex.ToString());
            }

            return listOfResults;
        }

        /// <summary>
        /// 1-dim List Distinct values
        /// </summary>
        public static List<string> ListDistinct(List<string> listWithDuplicates)
        {
            var listOfResults = new List<string>();
            try
            {
                // A null list makes Distinct throw, which is caught. So a null input yields a new
                // empty list, while an empty input yields the caller's own list.
                if (listWithDuplicates != null && listWithDuplicates.Count == 0)
                    return listWithDuplicates;

                // First occurrences win and keep their order: {"b","a","b"} becomes {"b","a"}.
                var distinctList = listWithDuplicates.Distinct();
                foreach (string ID in distinctList)
                {
                    listOfResults.Add(ID);
                }
            }

            catch (Exception ex)
            {
                log.ErrorFormat("Error returning Distinct list: {0}", ex.ToString());
            }

            return listOfResults;
        }

        /// <summary>
        /// 1-dim List Intersection
        /// </summary>
        public static List<string> ListIntersect(List<string> first, List<string> second)
        {
            var listOfResults = new List<string>();
            try
            {
                // Unlike the difference methods, every null or empty guard here returns the new
                // empty list, never one of the inputs.
                if (first == null || first.Count == 0)
                    return listOfResults;
                if (second == null)
                    return listOfResults;

                // The result holds the distinct items of first that also occur in second, in
                // first's order: {"x","y","x"} with {"x","z"} gives {"x"}.
                var intersectList = first.Intersect(second);
                foreach (string ID in intersectList)
                {
                    listOfResults.Add(ID);
                }
            }

            catch (Exception ex)
            {
                log.ErrorFormat("Error returning ListDifference: {0}", ex.ToString());
            }

            return listOfResults;
        }

        /// <summary>
        /// 1-dim List Distinct values
        /// </summary>
        public static List<int> ListDistinctInt(List<int> listWithDuplicates)
        {
            var listOfResults = new List<int>();
            try
            {
                // Same contract as ListDistinct, for ints: an empty input comes back as the same
                // instance, and a null input ends as a new empty list.
                if (listWithDuplicates != null && listWithDuplicates.Count == 0)
                    return listWithDuplicates;

                var distinctList = listWithDuplicates.Distinct();
                foreach (int ID in distinctList)
                {
                    listOfResults.Add(ID);
                }
            }

            catch (Exception ex)
            {
                log.ErrorFormat("Error returning Distinct list: {0}", ex.ToString());
            }

            return listOfResults;
        }

        public static string GetOSString(OperatingSystem osInfo)
        {
            string formattedOSType = null;

            // There is no try here, so a null osInfo throws a NullReferenceException to the
            // caller. Unix, Win32S, WinCE and any platform not listed leave the result null.
            switch (osInfo.Platform)
            {
                case PlatformID.Unix:
                    break;

                case PlatformID.Win32NT:
                    // Major versions below 3 or above 6 fall to the default text. A 5.x or 6.x
                    // version whose minor is not listed matches no inner case and returns null;
                    // 6.3 is one example.
                    switch (osInfo.Version.Major)
                    {
                        case 3:
                            formattedOSType = "Windows NT 3.51";
                            break;
                        case 4:
                            formattedOSType = "Windows NT 4.0";
                            break;
                        case 5:
                            {
                                switch (osInfo.Version.Minor)
                                {
                                    // Windows 2000 (build 2195) and XP 32-bit's (build 2600) Version are 5.*
                                    case 0:
                                        formattedOSType = "Windows 2000";
                                        break;
                                    case 1:
                                        formattedOSType = "Windows XP";
                                        break;
                                    case 2:
                                        formattedOSType = "Windows 2003";
                                        break;
                                }
                                break;
                            }

                        // Vista is version 6, Win7 & Windows Server 2008 R2 are 6.1.
                        case 6:
                            {
                                switch (osInfo.Version.Minor)
                                {
                                    case 0:
                                        formattedOSType = "Windows Vista";
                                        break;
                                    case 1:
                                        formattedOSType = "Windows 7";
                                        break;
                                    case 2:
                                        formattedOSType = "Windows 8";
                                        break;
                                }
                                break;
                            }

                        default:
                            formattedOSType = "Unknown Win32NT Windows";
                            break;
                    }
                    break;
                case PlatformID.Win32S:
                    break;

                case PlatformID.Win32Windows:
                    // On this platform only the minor version (and, for minor 10, the build) is
                    // checked; the major version is ignored.
                    switch (osInfo.Version.Minor)
                    {
                        case 0:
                            formattedOSType = "Windows 95";
                            break;
                        case 10:
                            {
                                // At minor 10, build 2222 is the only value that yields the Second
                                // Edition name; every other build gives plain Windows 98.
                                if (osInfo.Version.Build == 2222)
                                    formattedOSType = "Windows 98 Second Edition";
                                else
                                    formattedOSType = "Windows 98";
                                break;
                            }

                        case 90:
                            formattedOSType = "Windows ME";
                            break;
                        default:
                            formattedOSType = "Unknown Win32 Windows";
                            break;
                    }
                    break;

                case PlatformID.WinCE:
                    break;
            }
            return formattedOSType;
        }
    }
}
