using System;
using System.Collections.Generic;
using System.Data;
using Csla;
using FASTER.Application.Common;

namespace FASTER.Application.AutoEmail.Info
{
    /// <summary>
    /// The PM scheduler: when the PM due emails go out, and to whom the agent reports
    /// </summary>
    public class PmSchedulerInfo
    {
        public bool SendScheduledNotification { get; private set; }
        public bool InformUserOnLastOccurrence { get; private set; }
        public int CreatedUserID { get; private set; }
        public string AdminEmailID { get; private set; }
        public string CcEmailID { get; private set; }
        public string BccEmailID { get; private set; }
        /// <summary>
        /// Date and time of the first occurrence
        /// </summary>
        public DateTime FirstOccurrence { get; private set; }
        /// <summary>
        /// Days between two occurrences
        /// </summary>
        public int RecurrenceDays { get; private set; }
        /// <summary>
        /// The last day an occurrence may fall on
        /// </summary>
        public DateTime EndDate { get; private set; }

        private PmSchedulerInfo()
        { }

        #region Factory Methods
        /// <summary>
        /// Gets the scheduler; none fails with ExceptionResources.PmSchedulerInfoGet
        /// </summary>
        public static PmSchedulerInfo GetInfo()
        {
            return DataPortal.Fetch<PmSchedulerInfo>(null);
        }
        #endregion

        /// <summary>
        /// The occurrences, ascending: the first one, then every RecurrenceDays days while on or before the end date
        /// </summary>
        public List<DateTime> GerRecurrenceDates()
        {
            List<DateTime> dates = new List<DateTime>();
            for (DateTime date = FirstOccurrence; date.Date <= EndDate.Date; date = date.AddDays(RecurrenceDays))
            {
                dates.Add(date);
            }
            return dates;
        }

        #region Data Access
        private void DataPortal_Fetch(object criteria)
        {
            Database.Single("select * from pm_scheduler order by pm_scheduler_id limit 1", ExceptionResources.PmSchedulerInfoGet, Read);
        }

        private PmSchedulerInfo Read(IDataRecord record)
        {
            SendScheduledNotification = (bool)record["send_scheduled_notification"];
            InformUserOnLastOccurrence = (bool)record["inform_user_on_last_occurrence"];
            CreatedUserID = (int)record["created_user_id"];
            AdminEmailID = (string)record["admin_email_id"];
            CcEmailID = (string)record["cc_email_id"];
            BccEmailID = (string)record["bcc_email_id"];
            FirstOccurrence = (DateTime)record["first_occurrence"];
            RecurrenceDays = (int)record["recurrence_days"];
            EndDate = (DateTime)record["end_date"];
            return this;
        }
        #endregion
    }
}
