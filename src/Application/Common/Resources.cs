namespace FASTER.Application.Common
{
    /// <summary>
    /// Texts shared by the FASTER applications
    /// </summary>
    public static class StringResources
    {
        public const string GeneralException = "An unexpected error occurred: ";
        /// <summary>
        /// The name of the PM auto email template
        /// </summary>
        public const string PmAutoEmailTemplate = "PM Auto Email";
    }

    /// <summary>
    /// Texts of the failures of the data lookups
    /// </summary>
    public static class ExceptionResources
    {
        public const string PmSchedulerInfoGet = "The PM scheduler information could not be read. ";
        public const string ApplicationSettingsGet = "The application settings could not be read. ";
        public const string STLAutoEmailTemplateInfoGet = "The auto email template could not be read. ";
        public const string AutoEmailTemplateBodyInfoGet = "The auto email template body could not be read. ";
        public const string AssetPmInfoListGet = "The list of due asset PMs could not be read. ";
        public const string AssetContactInfoListGet = "The asset contacts could not be read. ";
        public const string EmailDeliveryFailed = "The email to {0} could not be delivered. ";
        public const string NotificationLogListNew = "The notification log could not be saved. ";
        public const string UserInfoGet = "The user information could not be read. ";
    }

    public enum DomainID
    {
        FASTER = 1
    }

    /// <summary>
    /// Names of the stored application settings
    /// </summary>
    public enum ApplicationSetting
    {
        AssetPathwayUserName,
        EmailSMTPServer,
        EmailSMTPServerPort,
        EmailAuthenticationRequired,
        EmailOutgoingMailIDs,
        EmailDefaultDomainName,
        EmailIncomingMailIDs
    }

    /// <summary>
    /// Standard auto email templates
    /// </summary>
    public enum AutoEmailTemplate
    {
        PmAutoEmailTemplate = 1
    }

    public enum NotificationCategory
    {
        Application = 1
    }

    public enum NotificationCategoryType
    {
        Email = 1,
        Application = 2
    }
}
