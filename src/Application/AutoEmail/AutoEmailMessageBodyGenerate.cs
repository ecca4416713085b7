/*
 * Looks up the template's subject and body together with the asset number, the PM's due date and a
 * person's name in one query, then puts the looked-up values into both texts. GenerateMessageBody
 * must succeed before Subject and MessageBody are read; a false result leaves them as they were.
 */
using System;
using System.Collections.Generic;
using FASTER.Application.Common;

namespace FASTER.Application.AutoEmail
{
    /// <summary>
    /// Fills an auto email template's subject and body for an asset PM and a person. The placeholders are
    /// [AssetNumber], [PM], [DueDate] and [Person]
    /// </summary>
    public class AutoEmailMessageBodyGenerate
    {
        public string Subject { get; private set; }
        public string MessageBody { get; private set; }

        /// <summary>
        /// False when the template, the asset or its PM is not found
        /// </summary>
        public bool GenerateMessageBody(int assetID, string pm, string templateName, int personID)
        {
            // The template side and the asset side are joined by a comma, so a row comes back only
            // when the template name, the asset and its PM all match; [Person] falls back to an
            // empty string when no person has personID.
            List<Dictionary<string, string>> rows = Database.Query(
                "select b.subject, b.body, a.asset_number, p.due_date, " +
                "coalesce((select first_name || ' ' || last_name from person where person_id = @p3), '') as person " +
                "from auto_email_template t join auto_email_template_body b on b.auto_email_template_id = t.auto_email_template_id, " +
                "asset a join asset_pm p on p.asset_id = a.asset_id where t.template_name = @p0 and a.asset_id = @p1 and p.pm = @p2",
                record => new Dictionary<string, string>
                {
                    { "[AssetNumber]", (string)record["asset_number"] },
                    { "[PM]", pm },
                    { "[DueDate]", ((DateTime)record["due_date"]).ToShortDateString() },
                    { "[Person]", (string)record["person"] },
                    { "subject", (string)record["subject"] },
                    { "body", (string)record["body"] }
                }, templateName, assetID, pm, personID);
            if (rows.Count == 0)
            {
                return false;
            }
            // Only the first row is used, and Fill replaces every key of that row's dictionary
            // wherever it occurs in the text.
            Subject = Fill(rows[0]["subject"], rows[0]);
            MessageBody = Fill(rows[0]["body"], rows[0]);
            return true;
        }

        private static string Fill(string text, Dictionary<string, string> values)
        {
            foreach (KeyValuePair<string, string> value in values)
            {
                text = text.Replace(value.Key, value.Value);
            }
            return text;
        }
    }
}
