using System;
using System.Collections.Generic;
using FASTER.Application.Common;

namespace FASTER.BusinessInfo.Asset
{
    /// <summary>
    /// A PM of an asset
    /// </summary>
    public class AssetPmInfo
    {
        public int AssetID { get; internal set; }
        public string AssetNumber { get; internal set; }
        public string Pm { get; internal set; }
    }

    /// <summary>
    /// The asset PMs due in an occurrence's window
    /// </summary>
    public class AssetPmInfoList : List<AssetPmInfo>
    {
        /// <summary>
        /// PMs due from the current occurrence's day (the previous one's when emails are pending) to before the
        /// next occurrence's day (no end when there is none), leaving out assets already logged for the template
        /// since that start day
        /// </summary>
        public static AssetPmInfoList GetInfoListByPmDue(bool isPendingEmails, int autoEmailTemplateID, DateTime? previousOccurrenceDate,
            DateTime currentOccurrenceDate, DateTime? nextOccurrenceDate)
        {
            DateTime start = isPendingEmails && previousOccurrenceDate.HasValue ? previousOccurrenceDate.Value.Date : currentOccurrenceDate.Date;
            AssetPmInfoList list = new AssetPmInfoList();
            list.AddRange(Database.Query(
                "select p.asset_id, a.asset_number, p.pm from asset_pm p join asset a on a.asset_id = p.asset_id " +
                "where p.due_date >= @p0 and (@p1::date is null or p.due_date < @p1::date) and not exists (select 1 from notification_log l " +
                "where l.asset_id = p.asset_id and l.auto_email_template_id = @p2 and l.sent_date >= @p0) order by a.asset_number, p.due_date, p.pm",
                record => new AssetPmInfo
                {
                    AssetID = (int)record["asset_id"],
                    AssetNumber = (string)record["asset_number"],
                    Pm = (string)record["pm"]
                }, start, nextOccurrenceDate.HasValue ? (object)nextOccurrenceDate.Value.Date : null, autoEmailTemplateID));
            return list;
        }
    }
}
