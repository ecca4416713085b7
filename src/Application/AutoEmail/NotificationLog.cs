/*
 * Collects one row per email recipient and writes them all to notification_log in a single
 * transaction. Both constructors are private, so rows come from NewChildNotificationLog and are
 * added to a list from NewList; Save then inserts them in list order.
 */
using System;
using System.Collections.Generic;
using FASTER.Application.Common;
using Npgsql;

namespace FASTER.Application.AutoEmail
{
    /// <summary>
    /// One recipient of an auto email
    /// </summary>
    public class NotificationLog
    {
        public int AutoEmailTemplateID { get; set; }
        public int AssetID { get; set; }
        public string AssetNumber { get; set; }
        /// <summary>
        /// Database.Command sends a null id as DBNull, so a row can name a person, a contact or
        /// neither.
        /// </summary>
        public int? PersonID { get; set; }
        public int? ContactID { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string NotificationType { get; set; }

        private NotificationLog()
        { }

        public static NotificationLog NewChildNotificationLog()
        {
            return new NotificationLog();
        }
    }

    /// <summary>
    /// Notification log rows saved together
    /// </summary>
    public class NotificationLogList : List<NotificationLog>
    {
        private NotificationLogList()
        { }

        public static NotificationLogList NewList()
        {
            return new NotificationLogList();
        }

        /// <summary>
        /// Inserts all rows in one transaction, stamped with the current local time
        /// </summary>
        public void Save()
        {
            // Taken once before the loop, so every row of one save carries the same sent_date.
            DateTime sentDate = Function.GetCurrentLocalDate();
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlTransaction transaction = connection.BeginTransaction())
            {
                foreach (NotificationLog log in this)
                {
                    Database.Command(connection,
                        "insert into notification_log (auto_email_template_id, asset_id, asset_number, person_id, contact_id, email_from, email_to, " +
                        "subject, description, notification_type, sent_date) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                        log.AutoEmailTemplateID, log.AssetID, log.AssetNumber, log.PersonID, log.ContactID, log.From, log.To,
                        log.Subject, log.Description, log.NotificationType, sentDate).ExecuteNonQuery();
                }
                // Reached only when every insert succeeded; an exception skips it, and disposing
                // the uncommitted transaction leaves no rows. An empty list commits without
                // inserting anything.
                transaction.Commit();
            }
        }
    }
}
