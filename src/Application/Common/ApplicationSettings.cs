/*
 * Reads stored setting and value pairs, both as strings, from application_settings. GetInfo
 * fetches one named setting of the FASTER domain and fails when it is missing, while GetList
 * returns all settings of any domain sorted by name, and an empty list when there are none.
 */
using System.Collections.Generic;

namespace FASTER.Application.Common
{
    /// <summary>
    /// One stored application setting
    /// </summary>
    public class ApplicationSettings
    {
        public string Setting { get; private set; }
        public string Value { get; private set; }

        internal static ApplicationSettings Read(System.Data.IDataRecord record)
        {
            return new ApplicationSettings { Setting = (string)record["setting"], Value = (string)record["value"] };
        }
    }

    /// <summary>
    /// The value of one application setting of the FASTER domain
    /// </summary>
    public static class ApplicationSettingsInfo
    {
        public static ApplicationSettings GetInfo(ApplicationSetting setting)
        {
            // The enum name is the stored setting name and is also appended to the failure text,
            // e.g. a missing EmailSMTPServer row fails with ApplicationSettingsGet followed by
            // "EmailSMTPServer".
            return Database.Single("select setting, value from application_settings where domain_id = @p0 and setting = @p1",
                ExceptionResources.ApplicationSettingsGet + setting, ApplicationSettings.Read, (int)DomainID.FASTER, setting.ToString());
        }
    }

    /// <summary>
    /// All application settings of a domain
    /// </summary>
    public class ApplicationSettingsList : List<ApplicationSettings>
    {
        public static ApplicationSettingsList GetList(int domainID)
        {
            ApplicationSettingsList list = new ApplicationSettingsList();
            list.AddRange(Database.Query("select setting, value from application_settings where domain_id = @p0 order by setting", ApplicationSettings.Read, domainID));
            return list;
        }
    }
}
