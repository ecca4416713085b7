using System.Collections.Generic;
using System.Linq;
using FASTER.Application.Common;

namespace FASTER.Application.FieldConfiguration
{
    /// <summary>
    /// Selects entries of the notification matrix
    /// </summary>
    public class NotificationCriteria
    {
        public int NotificationCategoryID { get; set; }
        /// <summary>
        /// The organization the notification is about
        /// </summary>
        public string ReferenceID { get; set; }
        public int PersonNotificationSettingsID { get; set; }
    }

    /// <summary>
    /// A person's notification settings assigned to an organization
    /// </summary>
    public class PersonNotificationAssignmentInfo
    {
        public int PersonNotificationSettingsID { get; internal set; }
    }

    /// <summary>
    /// The notification matrix entries of a category and organization
    /// </summary>
    public class PersonNotificationAssignmentInfoList : List<PersonNotificationAssignmentInfo>
    {
        public static PersonNotificationAssignmentInfoList GetInfoListForEmailAgentUser(NotificationCriteria criteria)
        {
            PersonNotificationAssignmentInfoList list = new PersonNotificationAssignmentInfoList();
            list.AddRange(Database.Query("select a.person_notification_settings_id from person_notification_assignment a join person_notification_settings s " +
                "on s.person_notification_settings_id = a.person_notification_settings_id where s.notification_category_id = @p0 and a.reference_id = @p1 " +
                "order by a.person_notification_assignment_id",
                record => new PersonNotificationAssignmentInfo { PersonNotificationSettingsID = (int)record["person_notification_settings_id"] },
                criteria.NotificationCategoryID, criteria.ReferenceID));
            return list;
        }
    }

    /// <summary>
    /// Whether a person gets notifications of a category by email
    /// </summary>
    public class PersonNotificationSettingsInfo
    {
        public int PersonID { get; private set; }
        public bool SendEmailNotification { get; private set; }

        /// <summary>
        /// The settings of criteria's PersonNotificationSettingsID and category; null when there are none
        /// </summary>
        public static PersonNotificationSettingsInfo GetInfoListForEmailAgentUser(NotificationCriteria criteria)
        {
            return Database.Query("select person_id, send_email_notification from person_notification_settings " +
                "where person_notification_settings_id = @p0 and notification_category_id = @p1",
                record => new PersonNotificationSettingsInfo
                {
                    PersonID = (int)record["person_id"],
                    SendEmailNotification = (bool)record["send_email_notification"]
                }, criteria.PersonNotificationSettingsID, criteria.NotificationCategoryID).FirstOrDefault();
        }
    }
}
