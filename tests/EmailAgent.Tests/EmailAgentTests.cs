/*
 * Drives the email agent against the database and reads the messages a local mail server writes
 * into a maildir, one file each. Each test starts from empty tables and an empty maildir and seeds
 * rows through the helpers. It then calls the agent's non-public OnStart, timer_Elapsed and OnStop
 * by reflection, or calls EmailAgentHelper directly. Parallel runs are off because every test
 * shares these tables, the maildir and the process-wide signed-in user.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Csla;
using FASTER.Application.AutoEmail.Info;
using FASTER.Application.Common;
using FASTER.EmailAgent.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FASTER.EmailAgent.Tests
{
    /// <summary>
    /// The agent's jobs against the faster database and the mail server that setup.sh starts
    /// </summary>
    public class EmailAgentTests : IDisposable
    {
        private const string Maildir = "/tmp/emailagent-mail/new";

        public EmailAgentTests()
        {
            Dispose();
        }

        /// <summary>
        /// Empties the tables and the maildir that the tests fill
        /// </summary>
        public void Dispose()
        {
            // restart identity resets the serial ids to 1, which the seed rows rely on: Assets
            // gives the two persons ids 1 and 2, and the asset, settings and assignment rows all
            // refer to id 1.
            Sql("truncate pm_scheduler, asset_pm, asset_contact, person_notification_assignment, person_notification_settings, notification_log, asset, person restart identity");
            foreach (string file in Directory.GetFiles(Maildir))
            {
                File.Delete(file);
            }
        }

        #region Jobs
        [Fact]
        public void StartSignsInAndStopSignsOut()
        {
            EmailAgent agent = Start();
            Assert.Equal("emailagent", EmailAgentHelper._ZENNOTIAIdentity.Name);
            Run(agent, "OnStop");
            Assert.False(ApplicationContext.User.Identity.IsAuthenticated);
        }

        [Fact]
        public void TickOnTheOccurrenceDaySendsOnce()
        {
            Assets();
            Scheduler(DateTime.Today, 7, DateTime.Today.AddDays(30), true);
            EmailAgent agent = Start();
            Run(agent, "timer_Elapsed", null, null);
            Run(agent, "timer_Elapsed", null, null);
            // The second tick on the same day adds no mail, because the first tick's log rows make
            // the asset fail the not-exists filter of AssetPmInfoList. One mail holds every
            // recipient while each recipient gets its own log row, hence one file and two rows.
            Assert.Single(Mails());
            Assert.Equal(2L, Scalar("select count(*) from notification_log"));
            Run(agent, "OnStop");
        }

        [Fact]
        public void TickOnTheOccurrenceDayKeepsFailedEmailsPending()
        {
            Assets();
            Scheduler(DateTime.Today, 7, DateTime.Today.AddDays(30), true);
            EmailAgent agent = Start();
            // Renaming the table makes the due query throw inside the tick; the finally block
            // restores it even if the tick itself throws.
            Sql("alter table asset_pm rename to asset_pm_away");
            try
            {
                Run(agent, "timer_Elapsed", null, null);
            }
            finally
            {
                Sql("alter table asset_pm_away rename to asset_pm");
            }
            Assert.Empty(Mails());
            Assert.True((bool)Field(agent, "_isPendingEmails"));
            Run(agent, "OnStop");
        }

        [Fact]
        public void SendAutoEmailsMailsContactAndMatrixPersonAndLogsEach()
        {
            Assets();
            Scheduler(DateTime.Today, 7, DateTime.Today.AddDays(30), true);
            bool isPending = false;
            // There is no previous occurrence and the next one is a week away; the pending flag
            // starts false and must stay so after a full send.
            EmailAgentHelper.SendAutoEmails(ref isPending, null, DateTime.Today, DateTime.Today.AddDays(7), false, PmSchedulerInfo.GetInfo());
            string mail = Mails().Single();
            Assert.Contains("X-MailFrom: faster@localhost", mail);
            // One message reaches the matrix person, the asset contact and the scheduler's cc and
            // bcc addresses.
            Assert.Contains("X-RcptTo: mary@localhost, carl@localhost, cc@localhost, bcc@localhost", mail);
            Assert.Contains("Subject: PM due: A-100 PM-A", mail);
            Assert.Contains("Dear Mary Matrix", mail);
            // Each log row is shown as email:contact_id:person_id. The contact row carries contact
            // id 1 and no person, the matrix row carries person id 2 and no contact, and cc and
            // bcc get no rows.
            Assert.Equal("carl@localhost:1:,mary@localhost::2", Scalar("select string_agg(email_to || ':' || coalesce(contact_id::text, '') || ':' || coalesce(person_id::text, ''), ',' order by email_to) from notification_log"));
            Assert.False(isPending);
        }

        [Fact]
        public void LastOccurrenceSendsAndTellsTheAdministrator()
        {
            Assets();
            // An occurrence a week ago, every 7 days, with the end today makes today the last
            // occurrence.
            Scheduler(DateTime.Today.AddDays(-7), 7, DateTime.Today, true);
            EmailAgent agent = Start();
            Run(agent, "timer_Elapsed", null, null);
            string[] mails = Mails();
            Assert.Equal(2, mails.Length);
            // One file is the PM mail, the other the notice to the scheduler's admin address.
            Assert.Contains(mails, mail => mail.Contains("X-RcptTo: admin@localhost") && mail.Contains("Subject: PM Scheduler have no further occurrences. [Email Agent]"));
        }

        [Fact]
        public void InstallerRegistersTheNameTheServiceRunsWith()
        {
            ServiceInstaller installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(new EmailAgent().ServiceName, installer.ServiceName);
        }
        #endregion

        #region Rules
        [Fact]
        public void SignInWithAnUnknownUserIsAnError()
        {
            bool isException = false;
            // GetUserInfo finds no user named nobody, so Database.Single throws; GetUserIdentity
            // must report that through isException and return false. The finally block puts the
            // name back for the other tests.
            Sql("update application_settings set value = 'nobody' where setting = 'AssetPathwayUserName'");
            try
            {
                Assert.False(EmailAgentHelper.GetUserIdentity(ref isException));
                Assert.True(isException);
            }
            finally
            {
                Sql("update application_settings set value = 'emailagent' where setting = 'AssetPathwayUserName'");
            }
        }

        [Fact]
        public void RecurrenceDatesRunEveryNDaysToTheEndDate()
        {
            Scheduler(new DateTime(2026, 1, 1, 9, 30, 0), 10, new DateTime(2026, 1, 31), true);
            // First occurrence on day 1 at 9:30, every 10 days, ending on day 31, gives days 1,
            // 11, 21 and 31, each keeping 9:30, so the end date itself is included.
            Assert.Equal(new[] { 1, 11, 21, 31 }.Select(day => new DateTime(2026, 1, day, 9, 30, 0)), PmSchedulerInfo.GetInfo().GetRecurrenceDates());
        }

        [Fact]
        public void TickTakesTheLatestPreviousAndTheNextOccurrence()
        {
            // Occurrences fall 20, 13 and 6 days ago, then 1 and 8 days ahead, so the latest past
            // one is 6 days ago and the next is tomorrow.
            Scheduler(DateTime.Today.AddDays(-20), 7, DateTime.Today.AddDays(30), true);
            EmailAgent agent = Start();
            Run(agent, "timer_Elapsed", null, null);
            Assert.Equal(DateTime.Today.AddDays(-6), Field(agent, "_previousOccurrenceDate"));
            Assert.Equal(DateTime.Today.AddDays(1), Field(agent, "_nextOccurrenceDate"));
            Run(agent, "OnStop");
        }

        [Fact]
        public void TickWithNotificationsOffSendsNothingUntilSwitchedOn()
        {
            Assets();
            Scheduler(DateTime.Today, 7, DateTime.Today.AddDays(30), false);
            EmailAgent agent = Start();
            Run(agent, "timer_Elapsed", null, null);
            Assert.Empty(Mails());
            // The flag is read again on the next tick, so switching it on lets the same occurrence
            // day send.
            Sql("update pm_scheduler set send_scheduled_notification = true");
            Run(agent, "timer_Elapsed", null, null);
            Assert.Single(Mails());
            Run(agent, "OnStop");
        }

        [Fact]
        public void PmDueWindowRunsToTheNextOccurrenceAndLeavesOutLoggedAssets()
        {
            Sql("insert into asset (asset_number, organization) values ('A-100', 'ORG1'), ('A-200', 'ORG1')");
            // PM rows fall due yesterday, today and in a week on asset 1, plus one due today on
            // asset 2, which the next insert logs as already sent.
            Sql("insert into asset_pm (asset_id, pm, due_date) values (1, 'Late', @p0), (1, 'Today', @p1), (1, 'Next', @p2), (2, 'Logged', @p1)",
                DateTime.Today.AddDays(-1), DateTime.Today, DateTime.Today.AddDays(7));
            Sql("insert into notification_log (auto_email_template_id, asset_id, asset_number, email_from, email_to, subject, description, notification_type, sent_date) " +
                "values (1, 2, 'A-200', 'f', 't', 's', 'd', 'Email', @p0)", DateTime.Now);
            // Not pending starts at today: Late is before it, Next sits at the exclusive end and
            // Logged is left out by its log row. Pending starts 7 days back and takes in Late. A
            // null next has no end, so Next comes back.
            Assert.Equal(new[] { "Today" }, Due(false, DateTime.Today.AddDays(7)));
            Assert.Equal(new[] { "Late", "Today" }, Due(true, DateTime.Today.AddDays(7)));
            Assert.Equal(new[] { "Today", "Next" }, Due(false, null));
        }

        [Fact]
        public void LookupFailuresStopTheSend()
        {
            Assets();
            Scheduler(DateTime.Today, 7, DateTime.Today.AddDays(30), true);
            bool isPmSchedulerSettingsExist = true;
            Sql("delete from pm_scheduler");
            Assert.Null(EmailAgentHelper.GetPmSchedulerInfo(ref isPmSchedulerSettingsExist));
            Assert.False(isPmSchedulerSettingsExist);
            Scheduler(DateTime.Today, 7, DateTime.Today.AddDays(30), true);
            // Each change is undone after one send: an empty EmailDefaultDomainName, a template no
            // longer linked to standard template 1, and a body moved to another template. None of
            // them sends mail or leaves emails pending.
            AssertNothingSent("update application_settings set value = '' where setting = 'EmailDefaultDomainName'",
                "update application_settings set value = 'localhost' where setting = 'EmailDefaultDomainName'", false);
            AssertNothingSent("update auto_email_template set stl_auto_email_template_id = 99", "update auto_email_template set stl_auto_email_template_id = 1", false);
            AssertNothingSent("insert into auto_email_template values (2, 2, 'Other'); update auto_email_template_body set auto_email_template_id = 2",
                "update auto_email_template_body set auto_email_template_id = 1; delete from auto_email_template where auto_email_template_id = 2", false);
            // Only a failing due-PM query leaves the pending flag set.
            AssertNothingSent("alter table asset_pm rename to asset_pm_away", "alter table asset_pm_away rename to asset_pm", true);
        }

        [Fact]
        public void ContactsWithoutEmailOrPmPermissionAreLeftOutAndAddressesListedOnce()
        {
            Assets();
            Scheduler(DateTime.Today, 7, DateTime.Today.AddDays(30), true);
            // The four extra contacts have no email, no PM permission, an inactive status, and the
            // matrix person's address.
            Sql("insert into asset_contact (asset_id, person_id, email, can_email_pm, is_active) values " +
                "(1, 1, null, true, true), (1, 1, 'no@localhost', false, true), (1, 1, 'gone@localhost', true, false), (1, 2, 'mary@localhost', true, true)");
            bool isPending = false;
            EmailAgentHelper.SendAutoEmails(ref isPending, null, DateTime.Today, null, false, PmSchedulerInfo.GetInfo());
            Assert.Contains("X-RcptTo: mary@localhost, carl@localhost, cc@localhost", Mails().Single());
            Assert.Equal("carl@localhost,mary@localhost", Scalar("select string_agg(email_to, ',' order by email_to) from notification_log"));
        }
        #endregion

        #region Helpers
        private static void Assets()
        {
            Sql("insert into person (first_name, last_name, email) values ('Carl', 'Contact', 'carl@localhost'), ('Mary', 'Matrix', 'mary@localhost')");
            Sql("insert into asset (asset_number, organization) values ('A-100', 'ORG1')");
            Sql("insert into asset_pm (asset_id, pm, due_date) values (1, 'PM-A', @p0)", DateTime.Today.AddDays(1));
            Sql("insert into asset_contact (asset_id, person_id, email) values (1, 1, 'carl@localhost')");
            // Category 1 is NotificationCategory.Application; the assignment below ties these
            // settings, id 1, to the organization of asset A-100.
            Sql("insert into person_notification_settings (person_id, notification_category_id) values (2, 1)");
            Sql("insert into person_notification_assignment (person_notification_settings_id, reference_id) values (1, 'ORG1')");
        }

        private static void Scheduler(DateTime first, int days, DateTime end, bool send)
        {
            Sql("insert into pm_scheduler (first_occurrence, recurrence_days, end_date, send_scheduled_notification, created_user_id, admin_email_id, cc_email_id, bcc_email_id) " +
                "values (@p0, @p1, @p2, @p3, 1, 'admin@localhost', 'cc@localhost', 'bcc@localhost')", first, days, end, send);
        }

        private static void AssertNothingSent(string change, string undo, bool isPendingExpected)
        {
            bool isPending = false;
            // The undo runs in finally, so a failing send cannot leave the schema or data changed
            // for later tests.
            Sql(change);
            try
            {
                EmailAgentHelper.SendAutoEmails(ref isPending, null, DateTime.Today, null, false, PmSchedulerInfo.GetInfo());
            }
            finally
            {
                Sql(undo);
            }
            Assert.Empty(Mails());
            Assert.Equal(isPendingExpected, isPending);
        }

        private static string[] Due(bool isPending, DateTime? next)
        {
            // Uses template 1, a previous occurrence 7 days back and a current occurrence at 9:00
            // today, whose time GetInfoListByPmDue drops with Date.
            return FASTER.BusinessInfo.Asset.AssetPmInfoList.GetInfoListByPmDue(isPending, 1, DateTime.Today.AddDays(-7), DateTime.Today.AddHours(9), next)
                .Select(pm => pm.Pm).ToArray();
        }

        private static EmailAgent Start()
        {
            EmailAgent agent = new EmailAgent();
            // The string array is wrapped in an object array; passed alone, it would bind as the
            // params array itself and the call would carry no argument.
            Run(agent, "OnStart", new object[] { new string[0] });
            return agent;
        }

        private static void Run(EmailAgent agent, string method, params object[] args)
        {
            typeof(EmailAgent).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(agent, args);
        }

        private static object Field(EmailAgent agent, string name)
        {
            return typeof(EmailAgent).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(agent);
        }

        private static string[] Mails()
        {
            return Directory.GetFiles(Maildir).Select(File.ReadAllText).ToArray();
        }

        private static void Sql(string sql, params object[] values)
        {
            using (var connection = Database.Open())
            {
                Database.Command(connection, sql, values).ExecuteNonQuery();
            }
        }

        private static object Scalar(string sql)
        {
            using (var connection = Database.Open())
            {
                // count(*) is a bigint, which comes back as long, hence the 2L in the assertions.
                return Database.Command(connection, sql).ExecuteScalar();
            }
        }
        #endregion
    }
}
