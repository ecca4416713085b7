/*
 * Reads the one PM scheduler row with the lowest pm_scheduler_id and turns its first occurrence,
 * interval and end date into occurrence dates. GetInfo goes through DataPortal.Fetch, which builds
 * the object with the private constructor and calls DataPortal_Fetch; Read then fills the
 * properties and private fields from the row. When there is no row, Database.Single throws, and
 * DataPortal.Fetch wraps that failure in a DataPortalException.
 */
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
        private DateTime _firstOccurrence;
        private int _recurrenceDays;
        private DateTime _endDate;

        private PmSchedulerInfo()
        { }

        #region Factory Methods
        /// <summary>
        /// Gets the scheduler; none fails with ExceptionResources.PmSchedulerInfoGet
        /// </summary>
        public static PmSchedulerInfo GetInfo()
        {
            // The criteria is null because the query takes no key.
            return DataPortal.Fetch<PmSchedulerInfo>(null);
        }
        #endregion

        /// <summary>
        /// The occurrences, ascending: the first one, then every RecurrenceDays days while on or before the end date
        /// </summary>
        public List<DateTime> GetRecurrenceDates()
        {
            List<DateTime> dates = new List<DateTime>();
            // Only the day parts are compared, so each date keeps the first occurrence's time of
            // day. With the first occurrence on day 1, seven recurrence days and the end on day
            // 20, this yields days 1, 8 and 15.
            for (DateTime date = _firstOccurrence; date.Date <= _endDate.Date; date = date.AddDays(_recurrenceDays))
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
            // A database null in any of these columns makes its cast throw, so the fetch fails.
            SendScheduledNotification = (bool)record["send_scheduled_notification"];
            InformUserOnLastOccurrence = (bool)record["inform_user_on_last_occurrence"];
            CreatedUserID = (int)record["created_user_id"];
            AdminEmailID = (string)record["admin_email_id"];
            CcEmailID = (string)record["cc_email_id"];
            BccEmailID = (string)record["bcc_email_id"];
            _firstOccurrence = (DateTime)record["first_occurrence"];
            _recurrenceDays = (int)record["recurrence_days"];
            _endDate = (DateTime)record["end_date"];
            return this;
        }
        #endregion
    }
}
