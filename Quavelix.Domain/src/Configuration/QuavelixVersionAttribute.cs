using System;
using System.Reflection;

namespace Quavelix.Domain.Configuration
{
    /// <summary>
    /// Attribute for assembly to have the quaveLix version 
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class QuavelixVersionAttribute : Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="version">Version of quaveLix. Must be filled</param>
        /// <param name="versionDate">Version of quaveLix date</param>
        public QuavelixVersionAttribute(string version, string versionDate)
        {
            // An empty version is refused when the attribute is constructed, so GetVersion never
            // returns an empty string from a valid attribute.
            if(string.IsNullOrEmpty(version))
            {
                throw new NotSupportedException("Quavelix version must be filled");
            }

            Version = version;
            VersionDate = versionDate;
        }

        /// <summary>
        /// Quavelix version
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Quavelix version date
        /// </summary>
        public string VersionDate { get; private set; }

        /// <summary>
        /// Get the current version of quaveLix
        /// </summary>
        /// <returns>Version</returns>
        public static string GetVersion()
        {
            // Gets an attribute on the assembly
            object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(false);

            foreach (object customAttribute in customAttributes)
            {
                // Exact type comparison, so subclasses of this attribute are ignored.
                if(customAttribute.GetType() == typeof(QuavelixVersionAttribute))
                {
                    QuavelixVersionAttribute attr = (QuavelixVersionAttribute)customAttribute;
                    return attr.Version;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the current version date of quaveLix
        /// </summary>
        /// <returns>Version</returns>
        public static string GetVersionDate()
        {
            object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(false);

            foreach (object customAttribute in customAttributes)
            {
                if (customAttribute.GetType() == typeof(QuavelixVersionAttribute))
                {
                    QuavelixVersionAttribute attr = (QuavelixVersionAttribute)customAttribute;
                    return attr.VersionDate;
                }
            }

            return null;
        }
    }
}
