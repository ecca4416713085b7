/*
 * Runs as a Windows service that sends scheduled automatic emails from a repeating timer. OnStart
 * gets a user identity through EmailAgentHelper and enables the timer. Each Elapsed tick reloads
 * the scheduler settings, works out the previous, today's and next recurrence dates, and calls
 * EmailAgentHelper.SendAutoEmails when today's occurrence is due. The dates, the pending-email
 * flag and the restart flag are fields kept between ticks, so a send that leaves emails pending is
 * retried on a later tick with the dates stored by the tick that set the flag. The service stops
 * itself when identity lookup fails without an exception, when scheduler settings are missing, or
 * when no later occurrence remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Configuration;
using FASTER.Application.Common;
using FASTER.EmailAgent.Helper;
using FASTER.Application.AutoEmail.Info;
using FASTER.Application.Security;

namespace FASTER.EmailAgent
{
    public partial class EmailAgent : ServiceBase
    {
        /// <summary>
        /// Once Enabled, Elapsed fires on every Interval because AutoReset is left at its default.
        /// OnStart sets 5 minutes, the SetTimer overloads change the interval, and OnStop disposes
        /// the timer.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer();
        /// <summary>
        /// Set at the start of a tick and cleared on most exits, so a tick that arrives while
        /// another is still running does nothing. Paths that call Stop leave it set.
        /// </summary>
        private bool _inProcess;
        /// <summary>
        /// These hold the occurrence dates from the latest tick. DateTime.MinValue means there is
        /// no such occurrence, and InitializeVariables sets all three to it.
        /// </summary>
        private DateTime _previousOccurrenceDate;
        private DateTime _todaysOccurrence;
        private DateTime _nextOccurrenceDate;
        /// <summary>
        /// Set by SendAutoEmails through ref. When true, the next tick resends with the dates
        /// stored earlier, before it recomputes them.
        /// </summary>
        private bool _isPendingEmails;
        /// <summary>
        /// True from OnStart until the first send for today's occurrence. The pending retry passes
        /// it but does not clear it.
        /// </summary>
        private bool _isServiceRestart;
        /// <summary>
        /// Reloaded on each tick that passes the identity check. The pending retry uses the value
        /// from the previous tick.
        /// </summary>
        private PmSchedulerInfo _pmSchedulerInfo;

        public EmailAgent()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _isServiceRestart = true;
                Logger.Status("Start");
                _timer.Enabled = false;
                // This 5-minute interval is kept when the identity lookup succeeds. The failure
                // paths replace it through SetTimer.
                _timer.Interval = 300000; // 5 minutes
                _timer.Elapsed += timer_Elapsed;
                InitializeVariables();

                Logger.Status(String.Format(StringResources.EmailAgentServiceStarted, Function.GetCurrentUtcDate()));
                bool isException = false;
                // A false result with isException set is treated as a passing failure: the timer
                // is rearmed so a tick retries the lookup. A false result without an exception
                // stops the service.
                if (!EmailAgentHelper.GetUserIdentity(ref isException))
                {
                    if (isException)
                    {
                        int interval = 0;
                        // If the setting is missing or not a number, TryParse leaves interval at
                        // 0.
                        int.TryParse(ConfigurationManager.AppSettings["PendingEmailTimeInterval"], out interval);
                        SetTimer(interval);
                        _timer.Enabled = true;
                    }
                    else
                    {
                        Logger.Warning("OnStart::GetUserIdentity(ref isException):isException = false");
                        Stop();
                    }
                    return;
                }

                _timer.Enabled = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler eh = new ExceptionHandler();
                eh.LogException(ex, FASTER.Application.Common.StringResources.GeneralException + "Service start");
                int interval = 0;
                int.TryParse(ConfigurationManager.AppSettings["OnStartTimeIntervalForUser"], out interval);
                // Passing true converts the minutes straight to milliseconds, so a setting of 10
                // gives 600000. The timer is enabled even though start failed.
                SetTimer(interval, true);
                _timer.Enabled = true;
            }
        }  

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!_inProcess)
                {
                    _inProcess = true;
                    int interval = 0;
                    // This value serves as both the retry delay and the look-ahead window for
                    // today's occurrence.
                    int.TryParse(ConfigurationManager.AppSettings["PendingEmailTimeInterval"], out interval);
                    bool isException = false;
                    // The lookup runs only while the cached static identity is null, so once it
                    // succeeds, later ticks skip it.
                    if (EmailAgentHelper._ZENNOTIAIdentity == null && !EmailAgentHelper.GetUserIdentity(ref isException))
                    {
                        if (isException)
                        {
                            SetTimer(interval);
                            _inProcess = false;
                        }
                        else
                        {
                            Logger.Warning("timer_Elapsed::GetUserIdentity(ref isException):isException = false");
                            Stop();
                        }
                        return;
                    }

                    // Round-tripping through the short date string drops the time of day, so the
                    // comparisons below are by calendar date.
                    DateTime currentDate = Convert.ToDateTime(Function.GetCurrentLocalDate().ToShortDateString());

                    if (_isPendingEmails)
                    {
                        // Pending emails are resent only while today is before the stored next
                        // occurrence, or when none was recorded; otherwise they are dropped.
                        // Clearing the flag first lets SendAutoEmails set it again if emails still
                        // remain.
                        if (currentDate < _nextOccurrenceDate || _nextOccurrenceDate == DateTime.MinValue)
                        {
                            _isPendingEmails = false;
                            EmailAgentHelper.SendAutoEmails(ref _isPendingEmails, _previousOccurrenceDate, _todaysOccurrence,
                                _nextOccurrenceDate, _isServiceRestart, _pmSchedulerInfo);
                        }
                        else
                        {
                            _isPendingEmails = false;
                        }
                    }
                    bool isPmSchedulerSettingsExist = true;
                    // A false flag stops the service. A null result with settings present rearms
                    // the timer and tries again on a later tick.
                    _pmSchedulerInfo = EmailAgentHelper.GetPmSchedulerInfo(ref isPmSchedulerSettingsExist);
                    if (!isPmSchedulerSettingsExist)
                    {
                        Logger.Warning("timer_Elapsed::isPmSchedulerSettingsExist = {0}", isPmSchedulerSettingsExist);
                        Stop();
                        return;
                    }
                    if (_pmSchedulerInfo == null)
                    {
                        SetTimer(interval);
                        _inProcess = false;
                        return;
                    }
                    // The agent keeps running, so sending starts again once it is enabled.
                    if (!_pmSchedulerInfo.SendScheduledNotification)
                    {
                        Logger.Warning(StringResources.AutoSendEmailsNotAllowed);
                        _inProcess = false;
                        return;
                    }
                    List<DateTime> recurrences = _pmSchedulerInfo.GetRecurrenceDates();
                    // The recurrences are ascending, so the previous occurrence is the last one
                    // before today. FirstOrDefault and LastOrDefault yield DateTime.MinValue when
                    // nothing matches, which the checks below treat as "no such occurrence".
                    _previousOccurrenceDate = recurrences.Where(recurrenceDate => Convert.ToDateTime(recurrenceDate.ToShortDateString()) < currentDate).LastOrDefault();
                    _todaysOccurrence = recurrences.Where(recurrenceDate => Convert.ToDateTime(recurrenceDate.ToShortDateString()) == currentDate).FirstOrDefault();
                    _nextOccurrenceDate = recurrences.Where(recurrenceDate => Convert.ToDateTime(recurrenceDate.ToShortDateString()) > currentDate).FirstOrDefault();

                    if (_todaysOccurrence != DateTime.MinValue)
                    {
                        // For example, with interval 5 at 09:58, an occurrence at 10:00 is sent
                        // because 10:00 is before 10:03. One at 14:00 is not sent yet.
                        if (_todaysOccurrence < Function.GetCurrentLocalDate().AddMinutes(interval))
                        {
                            EmailAgentHelper.SendAutoEmails(ref _isPendingEmails, _previousOccurrenceDate, _todaysOccurrence,
                                _nextOccurrenceDate, _isServiceRestart, _pmSchedulerInfo);
                            // _isPendingEmails keeps what SendAutoEmails set, so emails left pending
                            // are retried on the following ticks.
                            _isServiceRestart = false;
                        }
                        else
                        {
                            // Treating a later-today occurrence as the next one keeps the check
                            // below from stopping the service before that occurrence is sent.
                            _nextOccurrenceDate = _todaysOccurrence;
                        }
                    }

                    // The date is MinValue here only when no recurrence falls after today and
                    // today's occurrence was either sent on this tick or does not exist.
                    if (_nextOccurrenceDate == DateTime.MinValue)
                    {
                        // The user is informed only on the day of the final occurrence, after that
                        // occurrence's send.
                        if (_pmSchedulerInfo.InformUserOnLastOccurrence && _todaysOccurrence != DateTime.MinValue)
                        {
                            EmailAgentHelper.InformUserForLastOccurrence(_pmSchedulerInfo.CreatedUserID, _pmSchedulerInfo.AdminEmailID, Function.GetCurrentUtcDate());
                        }
                        Logger.Warning("timer_Elapsed::(this._nextOccurrenceDate == DateTime.MinValue): all occurrences have finished");
                        Stop();
                        return;
                    }
                    
                    // Releases the guard so the next tick runs. The timer keeps its current
                    // interval.
                    _inProcess = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler eh = new ExceptionHandler();
                eh.LogException(ex, FASTER.Application.Common.StringResources.GeneralException + "Send Auto Emails");
                // The error is logged and the guard released, so the timer keeps ticking and the
                // next tick starts over.
                _inProcess = false;
            }
        }        

        protected override void OnStop()
        {
            try
            {
                // The finally block disposes the timer even if logout or logging throws.
                ZENNOTIAPrincipal.Logout();
                Logger.Status(String.Format(StringResources.EmailAgentServiceStopped, Function.GetCurrentUtcDate()));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                _timer.Dispose();
            }
        }       

        /// <summary>
        /// Puts the guard, the pending flag and the occurrence dates back to their start values,
        /// with MinValue as the "none" date the tick logic checks.
        /// </summary>
        void InitializeVariables()
        {
            _inProcess = false;
            _previousOccurrenceDate = DateTime.MinValue;
            _todaysOccurrence = DateTime.MinValue;
            _nextOccurrenceDate = DateTime.MinValue;
            _isPendingEmails = false;
        }

        void SetTimer(DateTime nextOccurenceDate)
        {
            try
            {
                // This is the gap from now to the target, in ticks, at 10,000 ticks per
                // millisecond.
                long interval = nextOccurenceDate.Ticks - Function.GetCurrentLocalDate().Ticks;
                // A target already in the past falls back to DefaultTimeInterval, which is used as
                // milliseconds just as read.
                if (interval < 0)
                {
                    int defaultInterval = 0;
                    int.TryParse(ConfigurationManager.AppSettings["DefaultTimeInterval"], out defaultInterval);
                    _timer.Interval = defaultInterval;
                }
                else
                {
                    // For example, a target 5 minutes ahead is 3,000,000,000 ticks, which gives
                    // 300000 ms.
                    _timer.Interval = (interval / TimeSpan.TicksPerMillisecond);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler eh = new ExceptionHandler();
                // If setting Interval throws, for instance on a non-positive value, the error is
                // logged and the previous interval stays.
                eh.LogException(ex, FASTER.Application.Common.StringResources.GeneralException + "Set Timer");
            }
        }

        void SetTimer(int intervalInMinutes)
        {
            // The DateTime overload subtracts a second reading of now, so the result is close to
            // intervalInMinutes times 60000 ms.
            SetTimer(Function.GetCurrentLocalDate().AddMinutes(intervalInMinutes));
        }

        private void SetTimer(int intervalInMinutes, bool isCheckDate)
        {
            try
            {
                // When isCheckDate is false the interval is left unchanged.
                if (isCheckDate)
                {
                    _timer.Interval = (intervalInMinutes * 60 * 1000);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler eh = new ExceptionHandler();
                eh.LogException(ex, FASTER.Application.Common.StringResources.GeneralException + "Set Timer");
            }
        }
    }
}
