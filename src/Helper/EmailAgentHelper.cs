using Csla;
using Csla.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using FASTER.MembershipProvider;
using FASTER.Application.Common;
using FASTER.Application.FieldConfiguration;
using FASTER.Application.AutoEmail;
using FASTER.Application.AutoEmail.Info;
using FASTER.BusinessInfo.Asset;
using FASTER.Application.TableLookup;
using FASTER.Application.Security;
using System.Data.SqlTypes;

namespace FASTER.EmailAgent.Helper
{
    /// <summary>
    /// Class is used for placing all the email agent logic
    /// </summary>
    public class EmailAgentHelper
    {
        #region Variables

        /// <summary>
        /// To List
        /// </summary>
        public static string emailContactToList = string.Empty;
        #endregion
        #region Constructor
        /// <summary>  
        /// Initializes a new instance of the Email Agent
        /// </summary>  
        public EmailAgentHelper()
        { }
        #endregion

        #region Zennotia Identity
        /// <summary>
        /// Get the instance of ZENNOTIAIdentity
        /// </summary>
        public static ZENNOTIAIdentity _ZENNOTIAIdentity
        {
            get
            {
                try
                {
                    // The cast throws when the current CSLA principal's identity is not a
                    // ZENNOTIAIdentity; that is logged and null returned.
                    return (ZENNOTIAIdentity)ApplicationContext.User.Identity;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                return null;
            }
        }
        #endregion

        #region GetUserIdentity
        /// <summary>
        /// To provide credentials to log In
        /// </summary>
        /// <param name="isException" type="bool">
        /// <para>
        /// Hold the value of exception
        /// </para>
        /// </param>
        /// <returns>
        /// ValidateUser
        /// </returns>
        public static bool GetUserIdentity(ref bool isException)
        {
            try
            {
                string plainPassword;
                string userName;

                //Get the UserName from Application Setting Table
                userName = ApplicationSettingsInfo.GetInfo(ApplicationSetting.AssetPathwayUserName).Value;

                //Creating the object of the user info and getting the record from database
                UserInfo userDetails = UserInfo.GetUserInfo(userName);

                //Creating the object of the ZENNOTIA membership provider to decrypt the encrypted password
                ZENNOTIAMembershipProvider zennotiaMembershipProvider = new ZENNOTIAMembershipProvider(System.Web.Security.MembershipPasswordFormat.Encrypted);
                // The stored password is decrypted and passed back through ValidateUser, which
                // logs the service in as the configured account.
                plainPassword = zennotiaMembershipProvider.UnEncodePassword(userDetails.Password);

                //Validating the user credentials
                return zennotiaMembershipProvider.ValidateUser(userName, plainPassword);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, StringResources.UserAuthenticationFailed);
                // Tells the caller the false result came from an error rather than from rejected
                // credentials.
                isException = true;
            }

            Logger.Warning(StringResources.InvalidUser);
            return false;
        }
        #endregion

        #region SendAutoEmails


        /// <summary>
        /// Function to send auto email
        /// </summary>
        /// <param name="isPendingEmails" type="bool">
        /// <para>
        /// Identify if emails pending for sending or not 
        /// </para>
        /// </param>
        /// <param name=" previousOccurrenceDate" type="Nullable<DateTime>">
        /// <para>
        /// previousOccuranceDate
        /// </para>
        /// </param>
        /// <param name="todaysOccurrence" type="DateTime">
        /// <para>
        ///  Current Date Time
        /// </para>
        /// </param>
        /// <param name="nextOccurrenceDate" type="Nullable<DateTime>">
        /// <para>
        ///  nextOccuranceDate
        /// </para>
        /// </param>
        /// <param name="isServiceRestart" type="bool">
        /// <para>
        ///  isServiceRestart
        /// </para>
        /// </param>
        /// <param name="pmSchedulerInfo" type="PmSchedulerInfo">
        /// <para>
        ///  Pm Scheduler Info  details
        /// </para>
        /// </param>

        public static void SendAutoEmails(ref bool isPendingEmails,
                                         Nullable<DateTime> previousOccurrenceDate,
                                         DateTime todaysOccurrence,
                                         Nullable<DateTime> nextOccurrenceDate,
                                         bool isServiceRestart, PmSchedulerInfo pmSchedulerInfo)
        {
            try
            {

                // DateTime.MinValue is treated the same as no date, so the PM lookup receives null
                // for an unset boundary.
                if (previousOccurrenceDate.HasValue && previousOccurrenceDate == DateTime.MinValue)
                    previousOccurrenceDate = null;

                if (nextOccurrenceDate.HasValue && nextOccurrenceDate == DateTime.MinValue)
                    nextOccurrenceDate = null;
                string ccEmailID = string.Empty;
                string bccEmailID = string.Empty;

                //Gets All Application Settings List element
                ApplicationSettingsList applicationSettingsList = GetApplicationSettingsList(ref isPendingEmails);
                if (applicationSettingsList == null)
                    return;

                //checking for application settings
                var isBlankSetting = from applicationSettings in applicationSettingsList where applicationSettings.Value.Trim().Length == 0 select applicationSettings;

                // A blank SMTP server or port only stops the run when authentication is required;
                // a blank sender, incoming address, default domain or authentication flag always
                // stops it. Other blank settings are ignored.
                if (isBlankSetting.Count() > 0)
                {
                    foreach (ApplicationSettings item in isBlankSetting)
                    {
                        // Enum.Parse throws if a stored setting name has no matching
                        // ApplicationSetting value; that lands in the outer catch and marks emails
                        // pending.
                        ApplicationSetting appSt = (ApplicationSetting)Enum.Parse(typeof(ApplicationSetting), item.Setting);
                        if (appSt.Equals(ApplicationSetting.EmailSMTPServer) || appSt.Equals(ApplicationSetting.EmailSMTPServerPort))
                        {
                            // Convert.ToBoolean throws on a value other than "True" or "False",
                            // which also ends in the outer catch.
                            if (Convert.ToBoolean(ApplicationSettingsInfo.GetInfo(ApplicationSetting.EmailAuthenticationRequired).Value))
                            {
                                Logger.Warning(StringResources.EmailSettingsNotExist);
                                return;
                            }
                        }
                        else if (appSt == ApplicationSetting.EmailOutgoingMailIDs ||
                            appSt == ApplicationSetting.EmailDefaultDomainName ||
                            appSt == ApplicationSetting.EmailIncomingMailIDs
                            || appSt.Equals(ApplicationSetting.EmailAuthenticationRequired))
                        {
                            Logger.Warning(StringResources.EmailSettingsNotExist);
                            return;
                        }
                    }
                }

                ccEmailID = pmSchedulerInfo.CcEmailID;
                bccEmailID = pmSchedulerInfo.BccEmailID;

                //get auto email template info
                STLAutoEmailTemplateInfo stlAutoEmailTemplateInfo = GetStlAutoEmailTemplateInfo(ref isPendingEmails);
                if (stlAutoEmailTemplateInfo == null)
                    return;

                //Gets Auto Email template body info
                AutoEmailTemplateBodyInfo autoEmailTemplateBodyInfo = GetAutoEmailTemplateBodyInfo(stlAutoEmailTemplateInfo.AutoEmailTemplateID, ref isPendingEmails);
                if (autoEmailTemplateBodyInfo == null)
                    return;

                //if service restart situation arises 
                if (isServiceRestart)
                    isPendingEmails = false;

                //Gets asset Pm list
                AssetPmInfoList assetPmInfoList = GetAssetPmInfoList(ref isPendingEmails, stlAutoEmailTemplateInfo.AutoEmailTemplateID, previousOccurrenceDate, todaysOccurrence, nextOccurrenceDate);
                if (assetPmInfoList == null)
                    return;

                AssetContactInfoList assetContactInfoList = null;

                foreach (AssetPmInfo assetPmInfo in assetPmInfoList)
                {
                    // A fresh recipient map per asset keeps recipients of one asset from leaking
                    // into another's email.
                    Dictionary<string, List<string>> toList = new Dictionary<string, List<string>>();

                    // get Organization from assetID(15967)
                    string referenceID = AssetInfo.GetAssetOrganization(assetPmInfo.AssetID);

                    //Get contact information based on assetID(15967)
                    ConfigurePersonToList(NotificationCategory.Application, NotificationCategoryType.Email, toList, referenceID);

                    // Get Assest Contact
                    assetContactInfoList = GetAssetContactInfoList(assetPmInfo.AssetID, ref isPendingEmails);
                    // A failed contact lookup sets emails pending and skips only this asset; the
                    // rest of the list is still processed.
                    if (assetContactInfoList == null)
                        continue;

                    // Assets with neither contacts nor matrix recipients are skipped without an
                    // email or log entry.
                    if (assetContactInfoList.Count > 0 || toList.Count > 0)
                        SendEmails(ref isPendingEmails, autoEmailTemplateBodyInfo, assetPmInfo, assetContactInfoList, ccEmailID, bccEmailID, toList);

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, FASTER.Application.Common.StringResources.GeneralException + "Send Auto Emails");
                // Any unhandled failure leaves emails pending so a later run can retry.
                isPendingEmails = true;
            }
        }
        #endregion

        #region GetPmSchedulerInfo
        /// <summary>
        /// Gets the single instance for Pm Scheduler settings
        /// </summary>
        /// <param name="isPmSchedulerSettingsExist" type="bool">
        /// <para>
        /// To identify the pm scheduler settings exist or not
        /// </para>
        /// </param> 
        /// <returns>
        /// Pm scheduler settings
        /// </returns>
        public static PmSchedulerInfo GetPmSchedulerInfo(ref bool isPmSchedulerSettingsExist)
        {
            try
            {
                return PmSchedulerInfo.GetInfo();
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.Error(ex);
            }
            catch (DataPortalException ex)
            {
                // A data portal error whose message names the PM scheduler lookup means no
                // settings row exists; only then is the caller told settings are missing, other
                // errors are just logged.
                if (ex.Message.Contains(ExceptionResources.PmSchedulerInfoGet))
                {
                    Logger.Warning(StringResources.PmSchedulerSettingsNotExist);
                    isPmSchedulerSettingsExist = false;
                }
                else
                {
                    Logger.Error(ex);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, ExceptionResources.PmSchedulerInfoGet + "DomainID: " + DomainID.FASTER.ToString());
            }
            // Null means no scheduler settings could be read, whatever the cause.
            return null;
        }
        #endregion
        #region GetApplicationSettingsList
        /// <summary>
        /// Gets the all available application setting list.
        /// </summary>       
        /// <param name="isPendingEmails" type="bool">
        /// <para>
        ///  Identify if emails pending for sending or not
        /// </para>
        /// </param> 
        /// <returns>
        /// Application Settings list
        /// </returns>
        private static ApplicationSettingsList GetApplicationSettingsList(ref bool isPendingEmails)
        {
            try
            {
                return ApplicationSettingsList.GetList(Convert.ToInt32(DomainID.FASTER));
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, ExceptionResources.ApplicationSettingsGet + "DomainID: " + DomainID.FASTER.ToString());
            }
            // Any failure to read settings marks emails pending so the run is retried.
            isPendingEmails = true;
            return null;
        }
        #endregion

        #region GetStlAutoEmailTemplateInfo
        /// <summary>
        /// Gets the Stl auto Email template required for sending Email
        /// </summary>
        /// <param name="isPendingEmails" type="bool">
        /// <para>
        ///  Identify if emails pending for sending or not
        /// </para>
        /// </param> 
        /// <returns>
        /// STLAutoEmailTemplateInfo object
        /// </returns>
        private static STLAutoEmailTemplateInfo GetStlAutoEmailTemplateInfo(ref bool isPendingEmails)
        {
            try
            {
                return STLAutoEmailTemplateInfo.GetInfo(Convert.ToInt32(AutoEmailTemplate.PmAutoEmailTemplate));
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.Error(ex);
            }
            catch (DataPortalException ex)
            {
                // A missing template is logged as a warning and returns before the pending flag is
                // set, so no retry is requested for it.
                if (ex.Message.Contains(ExceptionResources.STLAutoEmailTemplateInfoGet))
                {
                    Logger.Warning(StringResources.AutoEmailTemplateNotExist);
                    return null;
                }

                Logger.Error(ex);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, ExceptionResources.STLAutoEmailTemplateInfoGet + "AutoEmailTemplate:" + AutoEmailTemplate.PmAutoEmailTemplate.ToString());
            }
            isPendingEmails = true;
            return null;
        }
        #endregion

        #region GetAutoEmailTemplateBodyInfo
        /// <summary>
        /// Method is used to get  the Auto Email Template Body Info by Auto Email Template ID
        /// </summary>
        /// <param name="autoEmailTemplateID" type="int">
        /// <para>
        ///Unique identifier for Auto Email Template
        /// </para>
        /// </param> 
        /// <returns>
        /// AutoEmailTemplateBodyInfo object
        /// </returns>
        private static AutoEmailTemplateBodyInfo GetAutoEmailTemplateBodyInfo(int autoEmailTemplateID, ref bool isPendingEmails)
        {
            try
            {
                return AutoEmailTemplateBodyInfo.GetInfoOfExistTemplate(autoEmailTemplateID);
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.Error(ex);
            }
            catch (DataPortalException ex)
            {
                // A missing template body returns without setting emails pending, unlike other
                // failures here.
                if (ex.Message.Contains(ExceptionResources.AutoEmailTemplateBodyInfoGet))
                {
                    Logger.Warning(StringResources.AutoEmailTemplateBodyNotExist);
                    return null;
                }

                Logger.Error(ex);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, ExceptionResources.AutoEmailTemplateBodyInfoGet + "AutoEmailTemplateID:" + autoEmailTemplateID.ToString());
            }
            isPendingEmails = true;
            return null;
        }
        #endregion

        #region GetAssetPmInfoList
        /// <summary>
        /// Method is used to get  the Asset Pm infolist
        /// </summary>
        /// <param name="isPendingEmails" type="bool">
        /// <para>
        ///  Identify if emails pending for sending or not
        /// </para>
        /// </param> 
        /// <param name="autoEmailTemplateID" type="int">
        /// <para>
        ///  Unique indentifier for auto email template
        /// </para>
        /// </param> 
        /// <param name="previousOccurenceDate" type="Nullable<DateTime>">
        /// <para>
        ///  Holds previous occurence date
        /// </para>
        /// </param> 
        /// <param name="currentOccurenceDate" type="DateTime">
        /// <para>
        ///  Holds todays occurence date
        /// </para>
        /// </param> 
        /// <param name="nextOccurenceDate" type="Nullable<DateTime>">
        /// <para>
        /// Holds next occurence date
        /// </para>
        /// </param> 

        /// <returns>
        /// AssetPmInfo list object
        /// </returns>
        private static AssetPmInfoList GetAssetPmInfoList(ref bool isPendingEmails, int autoEmailTemplateID, Nullable<DateTime> previousOccurenceDate, DateTime currentOccurenceDate, Nullable<DateTime> nextOccurenceDate)
        {
            try
            {
                return AssetPmInfoList.GetInfoListByPmDue(isPendingEmails, autoEmailTemplateID, previousOccurenceDate, currentOccurenceDate, nextOccurenceDate);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, ExceptionResources.AssetPmInfoListGet);
            }
            // Like the other lookups, a failed PM list leaves emails pending so a later run can
            // retry.
            isPendingEmails = true;
            return null;
        }
        #endregion

        #region GetAssetContactInfoList
        /// <summary>
        /// Method is used to get  the Asset Contact infolist
        /// </summary>
        /// <param name="isPendingEmails" type="bool">
        /// <para>
        ///  Identify if emails pending for sending or not
        /// </para>
        /// </param> 
        /// <param name="assetID" type="int">
        /// <para>
        ///  Unique indentifier for asset
        /// </para>
        /// </param> 
        /// <returns>
        /// AssetContactInfo list object
        /// </returns>
        private static AssetContactInfoList GetAssetContactInfoList(int assetID, ref bool isPendingEmails)
        {
            try
            {
                return AssetContactInfoList.GetActiveContactInfoList(assetID);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, ExceptionResources.AssetContactInfoListGet + "AssetID:" + assetID.ToString());
            }
            isPendingEmails = true;
            return null;
        }
        #endregion

        #region SendEmail
        /// <summary>
        /// Method is used to send the email
        /// </summary>
        /// <param name="isPendingEmails" type="bool">
        /// <para>
        ///  Identify if emails pending for sending or not
        /// </para>
        /// </param> 
        /// <param name="autoEmailTemplateBodyInfo" type="AutoEmailTemplateBodyInfo">
        /// <para>
        ///  Indentifier of auto email template object
        /// </para>
        /// </param> 
        /// <param name="assetPmInfo" type="AssetPmInfo">
        /// <para>
        ///  AssetPmInfo object
        /// </para>
        /// </param> 
        /// <param name="assetContactInfoList" type="AssetContactInfoList">
        /// <para>
        ///  AssetContactInfo list object
        /// </para>
        /// </param> 
        /// <param name="toList" type="List<string>">
        /// <para>
        ///  toList
        /// </para>
        /// </param> 
        /// <param name="ccEmailID" type="string">
        /// <para>
        ///  Holds Cc email id
        /// </para>
        /// </param> 
        /// <param name="bccEmailID" type="string">
        /// <para>
        ///  Holds Bcc email id
        /// </para>
        /// </param> 
        private static void SendEmails(ref bool isPendingEmails, AutoEmailTemplateBodyInfo autoEmailTemplateBodyInfo, AssetPmInfo assetPmInfo, AssetContactInfoList assetContactInfoList, string ccEmailID, string bccEmailID, Dictionary<string, List<string>> toList)
        {
            try
            {
                // Only contacts with an email address and CanEmailPM set are mailed; a contact
                // list filtered down to nothing still sends when the matrix supplied recipients.
                var filteredContactInfoList = from assetContactInfo in assetContactInfoList where !string.IsNullOrEmpty(assetContactInfo.Email) && assetContactInfo.CanEmailPM == true select assetContactInfo;

                if (filteredContactInfoList.Count() > 0 || toList.Count() > 0)
                {
                    foreach (AssetContactInfo assetContactInfo in filteredContactInfoList)
                    {
                        //To avoid duplicate person ids in the list
                        if (toList.ContainsKey(assetContactInfo.Email) == false)                            
                            toList.Add(assetContactInfo.Email, new List<string>() { "Email" , "ContactID" , assetContactInfo.ContactID.ToString(), assetContactInfo.PersonID.ToString()});
                    }

                    // A toList entry is [type, "PersonID", personId] from ConfigurePersonToList or
                    // [type, "ContactID", contactId, personId] from an asset contact, so a
                    // notification-matrix person's ID at index 2 is preferred as the person the
                    // body is generated for.
                    var contactPerId = toList.Values.Where(item=> item[1].Equals("PersonID")).Select(item => item[2]).FirstOrDefault();
                    
                    if(string.IsNullOrEmpty(contactPerId))
                        contactPerId = toList.Values.Where(item => item[1].Equals("ContactID")).Select(item => item[3]).FirstOrDefault();
                   

                    var emailcont = toList.Select(contact => contact.Key).Distinct();
                    // This static field is shared across calls and is also read by the catch
                    // block here, so its log message shows the most recently built To line, not
                    // necessarily the current one.
                    emailContactToList = string.Join(",", emailcont);

                    // Email Body Setup
                    AutoEmailMessageBodyGenerate autoEmailMessageBodyGenerate = new AutoEmailMessageBodyGenerate(); 
                    // The body is generated for the chosen person; a false result sends nothing
                    // and marks the asset pending.
                    if (autoEmailMessageBodyGenerate.GenerateMessageBody(assetPmInfo.AssetID, assetPmInfo.Pm, FASTER.Application.Common.StringResources.PmAutoEmailTemplate, Convert.ToInt32(contactPerId)))
                    {
                        Logger.RegressionTest(string.Format("EmailAgentHelper::SendEmails - {0} | {1} | {2} | {3}", "To:" + emailContactToList, "Cc:" + ccEmailID, "Bcc:" + bccEmailID
                                              , "From:" +autoEmailTemplateBodyInfo.EmailFrom));
                        // Send email to related contact
                        AutoEmailSend autoEmailSend = new AutoEmailSend(emailContactToList
                                                                       , ccEmailID
                                                                       , bccEmailID
                                                                       , autoEmailTemplateBodyInfo.EmailFrom
                                                                       , autoEmailMessageBodyGenerate.MessageBody
                                                                       , autoEmailMessageBodyGenerate.Subject);

                        // The log is written only after the send returns; if sending throws,
                        // nothing is logged and the asset stays pending.
                        autoEmailSend.SendAutoEmail();

                        // Insert Auto Email Log Details
                        InsertAutoEmailLog(ref isPendingEmails, autoEmailTemplateBodyInfo, assetPmInfo, autoEmailMessageBodyGenerate, toList);
                    }
                    else
                    {
                        Logger.Error(StringResources.EmailBodyGenerateFailed);
                        isPendingEmails = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, string.Format(ExceptionResources.EmailDeliveryFailed, emailContactToList));
                isPendingEmails = true;
            }
        }
        #endregion

        #region InsertAutoEmailLog
        /// <summary>
        /// Method is used to save the auto email log details
        /// </summary>
        /// <param name="isPendingEmails" type="bool">
        /// <para>
        /// Identify if emails pending for sending or not
        /// </para>
        /// </param>       
        /// <param name="autoEmailTemplateBodyInfo" type="AutoEmailTemplateBodyInfo">
        /// <para>
        ///  Identifier for Auto Email Template Body Info Object
        /// </para>
        /// </param>
        /// <param name="assetPmInfo" type="AssetPmInfo">
        /// <para>
        /// AssetPmInfo Object
        /// </para>
        /// </param>
        /// <param name="autoEmailMessageBodyGenerate" type="AutoEmailMessageBodyGenerate">
        /// <para>
        ///  Message body generate object
        /// </para>
        /// </param>
        private static void InsertAutoEmailLog(ref bool isPendingEmails, AutoEmailTemplateBodyInfo autoEmailTemplateBodyInfo, AssetPmInfo assetPmInfo, AutoEmailMessageBodyGenerate autoEmailMessageBodyGenerate
                                                , Dictionary<string, List<string>> toList)
        {
            try
            {
                NotificationLogList notificationLogList = NotificationLogList.NewList();
                NotificationLog notificationLog;
                foreach (var item in toList)
                {
                    notificationLog = NotificationLog.NewChildNotificationLog();
                    notificationLog.AutoEmailTemplateID = autoEmailTemplateBodyInfo.AutoEmailTemplateID;
                    notificationLog.AssetID = assetPmInfo.AssetID;
                    notificationLog.AssetNumber = assetPmInfo.AssetNumber;
                    // For both entry shapes index 2 holds the ID; index 1 decides whether it is
                    // stored as PersonID or ContactID.
                    if (item.Value.Count > 1 && string.IsNullOrEmpty(item.Value[2]) == false)
                    {
                        if (item.Value[1].Contains("PersonID"))
                            notificationLog.PersonID = Convert.ToInt32(item.Value[2]);
                        else
                            notificationLog.ContactID = Convert.ToInt32(item.Value[2]);
                    }
                    notificationLog.From = autoEmailTemplateBodyInfo.EmailFrom;
                    notificationLog.To = item.Key;
                    notificationLog.Description = autoEmailMessageBodyGenerate.MessageBody;
                    notificationLog.Subject = autoEmailMessageBodyGenerate.Subject;
                    // Index 0 is always "Email" for entries built in this class.
                    notificationLog.NotificationType = item.Value[0];
                    notificationLogList.Add(notificationLog);
                }
                // All log rows for one asset are saved together, so a save failure records none of
                // them while the email has already gone out.
                notificationLogList.Save();
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, ExceptionResources.NotificationLogListNew);
                isPendingEmails = true;
            }
        }
        #endregion

        #region InformUserForLastOccurrence
        /// <summary>
        /// If input is an invalid date, will send an email to reminding him to set up the session end point time
        /// </summary>
        /// <param name="userID" type="int">
        /// <para>
        /// Unique identifier of FASTER User
        /// </para>
        /// </param>
        /// <param name="emailTo" type="string">
        /// <para>
        /// Email last reminding email be send to
        /// </para>
        /// </param>
        /// <param name="lastOccurrenceDate" type="DateTime">
        /// <para>
        /// If invalid date will send reminder email
        /// </para>
        /// </param>
        public static void InformUserForLastOccurrence(int userID, string emailTo, DateTime lastOccurrenceDate)
        {
            try
            {
                // The stored date is converted to the user's time zone before it is shown in the
                // subject and body.
                lastOccurrenceDate = GetCurrentLocalDate(userID, lastOccurrenceDate);
                string emailSubject = string.Format(StringResources.InformUserSubject, lastOccurrenceDate.ToShortDateString());
                string messageFirst = string.Format(StringResources.InformUserMessageBody, lastOccurrenceDate.ToShortDateString());
                string emailBody = string.Format("{0} </br></br>{1}", messageFirst, StringResources.Thanks);
                // The sender address is taken from the PM template; if that lookup fails the
                // reminder is not sent and only logged.
                string emailFrom = AutoEmailTemplateBodyInfo.GetInfoOfExistTemplate(STLAutoEmailTemplateInfo.GetInfo(Convert.ToInt32(AutoEmailTemplate.PmAutoEmailTemplate)).AutoEmailTemplateID).EmailFrom;
                AutoEmailSend autoEmailSend = new AutoEmailSend(emailTo, string.Empty, string.Empty, emailFrom, emailBody, emailSubject);
                autoEmailSend.SendAutoEmail();
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, string.Format(ExceptionResources.EmailDeliveryFailed, emailTo));
            }
        }
        #endregion

        #region GetCurrentLocalDate
        /// <summary>
        /// Method is used to get current local date by user's time zone
        /// </summary>
        /// <param name="userID" type="int">
        /// <para>
        /// Unique identifier of FASTER User
        /// </para>
        /// </param>
        /// <param name="utcTime" type="DateTime">
        /// <para>
        /// the datetime value which want to change to local date
        /// </para>
        /// </param>
        private static DateTime GetCurrentLocalDate(int userID, DateTime utcTime)
        {
            DateTime localTime = utcTime;
            UserInfo userInfo = GetUserInfo(userID);
            if (userInfo != null)
            {
                try
                {
                    localTime = Function.ToLocalTime(localTime, userInfo.TimeZone);
                }
                catch (ArgumentException e)
                {
                    // A Local-kind value is rejected by the conversion, so it is retried as
                    // Unspecified to be read as is; any other argument error keeps the unconverted
                    // date.
                    if (localTime.Kind.Equals(DateTimeKind.Local))
                    {
                        localTime = Function.ToLocalTime(DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified), userInfo.TimeZone);
                    }
                    else
                    {
                        Logger.Error(e);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            // When the user or conversion is unavailable, the date passed in is returned
            // unchanged.
            return localTime;
        }
        #endregion

        #region GetUserInfo
        /// <summary>
        /// Gets the instance of UserInfo Object
        /// </summary>
        /// <param name="userID" type="int">
        /// <para>
        /// Assign user id
        /// </para>
        /// </param>
        /// <returns name="UserInfo">
        /// <para>
        /// Get user Instance
        /// </para>
        /// </returns>
        private static UserInfo GetUserInfo(int userID)
        {
            try
            {
                return UserInfo.GetUserInfoPartial(userID);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler();
                exceptionHandler.LogException(ex, ExceptionResources.UserInfoGet + "UserID:" + userID.ToString());
            }

            // Null makes GetCurrentLocalDate fall back to the unconverted date.
            return null;
        }
        #endregion


        /// <summary>
        /// ConfigurePersonToList for populating Dictionary HandleHoldToList based on the persons,persontypes configured in notification matrix
        /// </summary>
        /// <param name="notificationCategory" type="NotificationCategory">
        /// <para>
        /// NotificationCategory to get assigned persons
        /// </para>
        /// </param>
        /// <param name="notificationCategoryType" type="NotificationCategoryType">
        /// <para>
        /// NotificationCategoryType to get assigned person secured by security context
        /// </para>
        /// </param>
        /// <param name="referenceID" type="string">
        /// <para>
        /// To identify the organization is assigned an asset
        /// </para>
        /// </param>
        private static void ConfigurePersonToList(NotificationCategory notificationCategory, NotificationCategoryType notificationCategoryType, Dictionary<string, List<string>> toList, string referenceID)
        {
            NotificationCriteria notifiCategoryCriteria = new NotificationCriteria();
            notifiCategoryCriteria.NotificationCategoryID = Convert.ToInt32(notificationCategory);
            notifiCategoryCriteria.ReferenceID = referenceID;

            PersonNotificationAssignmentInfoList personNotificationAssignmentInfoList = PersonNotificationAssignmentInfoList.GetInfoListForEmailAgentUser(notifiCategoryCriteria);
            PersonNotificationSettingsInfo individualPersonNotificationSettingsInfo = null;
            foreach (PersonNotificationAssignmentInfo personNotificationAssignmentInfo in personNotificationAssignmentInfoList)
            {
                notifiCategoryCriteria.PersonNotificationSettingsID = personNotificationAssignmentInfo.PersonNotificationSettingsID;
                individualPersonNotificationSettingsInfo = PersonNotificationSettingsInfo.GetInfoListForEmailAgentUser(notifiCategoryCriteria);
                // Only settings linked to a real person (PersonID above zero) can add a recipient.
                if (individualPersonNotificationSettingsInfo != null && individualPersonNotificationSettingsInfo.PersonID > 0)
                {
                    // The call in this class always passes Email, so this check always passes
                    // there.
                    if (notificationCategoryType.Equals(NotificationCategoryType.Email) || notificationCategoryType.Equals(NotificationCategoryType.Application))
                    {
                        if (individualPersonNotificationSettingsInfo.SendEmailNotification)
                        {
                            PersonInfo personInfo = PersonInfo.GetInfo(individualPersonNotificationSettingsInfo.PersonID);
                            // Persons without an email are skipped, and an address already present
                            // keeps its first entry because Dictionary.Add throws on duplicates.
                            if (!String.IsNullOrEmpty(personInfo.Email) && !toList.ContainsKey(personInfo.Email))
                                toList.Add(personInfo.Email, new List<string>() { "Email" , "PersonID", personInfo.PersonID.ToString() });
                        }
                    }
                }
            }
        }
    }
}
