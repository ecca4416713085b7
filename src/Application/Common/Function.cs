using System;
using System.Configuration;

namespace FASTER.Application.Common
{
    /// <summary>
    /// Common functions for dates and the agent's configuration
    /// </summary>
    public static class Function
    {
        /// <summary>
        /// The service name of the email agent, from the configuration file
        /// </summary>
        public static string GetEmailAgentInstanceName()
        {
            return ConfigurationManager.AppSettings["EmailAgentInstanceName"];
        }

        /// <summary>
        /// The current date and time in UTC
        /// </summary>
        public static DateTime GetCurrentUtcDate()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// The current date and time of this machine
        /// </summary>
        public static DateTime GetCurrentLocalDate()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Converts a UTC date to the given time zone; a Local-kind date throws ArgumentException
        /// </summary>
        public static DateTime ToLocalTime(DateTime utc, string timeZone)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.FindSystemTimeZoneById(timeZone));
        }
    }
}
