/*
 * Builds and sends HTML mail through SmtpClient, either from a LinkEmailEntity (the SendEmail
 * overloads) or from report parameters (EmailPDFReport), and checks address lists before anything
 * is sent. The two shorter SendEmail overloads only fill an entity and pass it to the entity
 * overload. That overload validates the entity, picks real or test recipients from the operating
 * mode, attaches files, sends, and records the outcome against the notification ID. EmailPDFReport
 * follows the same path for report mail, but takes its mode from the report entity and writes
 * status through ReportEmail_UpdateStatus. The address helpers at the end use the MailAddress
 * constructor as the parser, so any string it rejects counts as invalid.
 */
using System;
using System.Net.Mail;
using System.Web;
using System.Data.SqlClient;
using System.Net;
using CYRINO.CORE.Entities;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Utilities;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// Every member is static, so the class holds no state between calls; each send creates and
    /// disposes its own MailMessage and SmtpClient.
    /// </summary>
    public class EmailManagerBLL : BaseBLL
    {
        #region "SendEmail Methods"
        /// <summary>Sends an email using the passed in parameters.</summary>
        public static bool SendEmail(string emailTo, string subject, string body, string companyID = null, bool checkEmailTestMode = true)
        {
            // Blank CC and BCC are passed on, so a call with only a To list goes through the same
            // validation and send path as a full one.
            return SendEmail(emailTo, string.Empty, string.Empty, subject, body, companyID, checkEmailTestMode);
        }
        /// <summary>Sends an email using the passed in parameters.</summary>
        public static bool SendEmail(string emailTo, string emailCC, string emailBCC, string subject, string body, string companyID = null, bool checkEmailTestMode = true)
        {
            // Packs the arguments into an entity so that all callers share one validation, send
            // and status-recording routine.
            LinkEmailEntity emailEntity = new LinkEmailEntity();
            emailEntity.EmailTo = emailTo;
            emailEntity.EmailCopy = emailCC;
            emailEntity.EmailBCC = emailBCC;
            emailEntity.EmailBody = body;
            emailEntity.EmailSubject = subject;
            emailEntity.CheckEmailTestMode = checkEmailTestMode;
            emailEntity.CompanyID = companyID;
            // A null companyID falls back to the session's company code, which decides whose
            // operating mode and test address are read later; an empty string is kept as given.
            if (companyID == null)
            {
                emailEntity.CompanyID = LTBaseWebBLL.GetCompanyCode(false);
            }
            return SendEmail(emailEntity);
        }
        /// <summary>Sends an email using the Email Entity.</summary>
        public static bool SendEmail(LinkEmailEntity emailEntity)
        {
            // Stays false on every early return or exception, so true means SmtpClient.Send
            // completed without throwing.
            bool bOk = false;
            string emailMessage = string.Empty;
            string emailMode = string.Empty;
            // Both objects are created before the try so that the finally block can dispose them
            // on every exit, including the early return after failed validation.
            MailMessage emailClient = new MailMessage();
            SmtpClient smtpClient = new SmtpClient();

			try
            {

                // CHECK ISVALIDATE EMAIL PACKAGE
                // =========================================
                if (IsValidEmailPackage(emailEntity) == false)
                {
                    // The validator has already written the failure status for this notification,
                    // so nothing more is recorded here.
                    return bOk;
                }


                if (!IsNullOrEmpty(emailEntity.EmailFrom))
                {
                    // When no sender is set, From stays empty and SmtpClient falls back to its
                    // configured default sender, if one exists.
                    emailClient.From = new MailAddress(emailEntity.EmailFrom.Trim());
                }


                // IF OPERATING MODE IS LIVE THEN MAIL TO ACTUAL 'TO', 'CC' and 'BCC' ELSE MAIL TO THE TEST EMAIL ADDRESS
                // =========================================
                if (emailEntity.CheckEmailTestMode)
                {
                    // The mode is read per company from configuration; any value other than
                    // "live", in any letter case, routes the mail to the test address.
                    emailMode = ConfigurationDAL.GetConfigurationRuleValue(LTBaseWebBLL.GetApplicationName(), emailEntity.CompanyID, "System.Operating.Mode");
                }
                else
                {
                    // Turning off CheckEmailTestMode forces real recipients whatever the
                    // configured mode is.
                    emailMode = "Live";
				}


				if (emailMode.ToLower() == "live")
                {
                    // Each field is split into single addresses and each one is normalised by
                    // ValidateSingleEmailAddress before it is added to its collection.
                    foreach (string thisEmail in StringFunction.Split(emailEntity.EmailTo))
                    {
                        emailClient.To.Add(ValidateSingleEmailAddress(thisEmail));
                    }
                    foreach (string thisEmail in StringFunction.Split(emailEntity.EmailCopy))
                    {
                        emailClient.CC.Add(ValidateSingleEmailAddress(thisEmail));
                    }
                    foreach (string thisEmail in StringFunction.Split(emailEntity.EmailBCC))
                    {
                        emailClient.Bcc.Add(ValidateSingleEmailAddress(thisEmail));
                    }
                }
                else // use test email address
                {

                    // In test mode the real To, CC and BCC are dropped entirely; only the
                    // configured test address list receives the mail.
                    string testEmailAddress = ConfigurationDAL.GetConfigurationRuleValue(LTBaseWebBLL.GetApplicationName(), emailEntity.CompanyID, "System.Test.EmailAddress");
                    // This changes the caller's entity, so the prefixed subject also appears in
                    // the sent mail and the status message, e.g. "Invoice" becomes "TEST EMAIL -
                    // Invoice".
                    emailEntity.EmailSubject = string.Format("TEST EMAIL - {0}", emailEntity.EmailSubject);
                    foreach (string thisEmail in StringFunction.Split(testEmailAddress))
                    {
                        emailClient.To.Add(ValidateSingleEmailAddress(thisEmail));
                    }
                }


                // add multiple attachment before
                // =========================================
                if (!IsNullOrEmpty(emailEntity.AttachmentFilePath))
                {
                    // AttachmentFilePath is a semicolon-separated list; blank entries, such as the
                    // one after a trailing ';', are skipped.
                    foreach (string thisFilePath in emailEntity.AttachmentFilePath.Split(';'))
                    {
                        if (thisFilePath.Trim().Length > 0)
                        {
                            string path = thisFilePath;
                            // A path that does not exist as given is treated as relative to the
                            // attachment folder, e.g. "inv.pdf" becomes "<attachment
                            // folder>\inv.pdf"; the combined path is not checked again, so a
                            // missing file makes the Attachment constructor throw into the catch.
                            if (!FileManagerBLL.FileExists(thisFilePath))
                            {
                                path = LTBaseWebBLL.GetAttachmentFilePath() + "\\" + thisFilePath;
                            }
                            Attachment emailAttachment = new Attachment(path);
                            emailClient.Attachments.Add(emailAttachment);
                        }
                    }
                }


                if (!IsNullOrEmpty(emailEntity.AttachmentList))
                {
                    // In-memory attachments are first written to disk under AttachmentPath and
                    // then attached from that file.
                    foreach (LinkAttachmentsEntity thisAttachment in emailEntity.AttachmentList)
                    {
                        FileAttachmentEntity file = new FileAttachmentEntity();

                        // The timestamp and GenerateRandom(3) prefix keep files with the same name
                        // from overwriting each other, e.g. "report.pdf" is saved as
                        // "<stamp>-<random>-report.pdf".
                        file.FileName = FileManagerBLL.GetDateTimeStamp() + "-" + FileManagerBLL.GenerateRandom(3) + "-" + thisAttachment.FileName;
                        file.FilePath = emailEntity.AttachmentPath;
                        file.FilePathAndName = string.Format("{0}\\{1}", file.FilePath, file.FileName);
                        file.ContentByte = thisAttachment.FileData;
                        FileManagerBLL.SaveByteToFile(file);

                        Attachment newFileAttachment = new Attachment(file.FilePathAndName);
                        emailClient.Attachments.Add(newFileAttachment);
                    }
                }




                //replace line breaks for the subject.
                emailClient.IsBodyHtml = true;
                // Flattens a multi-line subject into a single header line, e.g. "Q1\r\nSummary"
                // becomes "Q1  Summary".
                emailClient.Subject = emailEntity.EmailSubject.Replace('\r', ' ').Replace('\n', ' ');
                emailClient.Body = emailEntity.EmailBody;
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to every other outgoing connection in the application.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                smtpClient.Send(emailClient);

                // The status text depends on both the bypass flag and the mode, so the
                // notification log shows which routing rule sent the mail.
                if (emailEntity.CheckEmailTestMode == true)
                {
                    if (emailMode.ToLower() == "live") 
                    {
                        emailMessage = string.Format("{0} Email sent TO: {1} CC: {2} BCC: {3}. Subject: {4}"
                                    , System.DateTime.Now
									, emailEntity.EmailTo
									, emailEntity.EmailCopy
									, emailEntity.EmailBCC
									, emailEntity.EmailSubject);
                    }
                    else
                    {
                        // This message lists the original To, CC and BCC even though the mail went
                        // only to the test address; only the mode value in the text shows the
                        // redirect.
                        emailMessage = string.Format("{0} System Operating Mode: {1}. Email sent TO: {2} CC: {3} BCC: {4}. Subject: {5}"
                                    , System.DateTime.Now
                                    , emailMode, 
									emailEntity.EmailTo
									, emailEntity.EmailCopy
									, emailEntity.EmailBCC
									, emailEntity.EmailSubject);
                    }
                }
                else
                {
                    emailMessage = string.Format("{0} Bypass System Operating Mode = TRUE. Email sent TO: {1} CC: {2} BCC: {3}. Subject: {4}"
                                    , System.DateTime.Now
									, emailEntity.EmailTo
									, emailEntity.EmailCopy
									, emailEntity.EmailBCC
									, emailEntity.EmailSubject);
                }

                // Status is recorded only for entities that carry a notification ID; ad hoc sends
                // without one are not tracked.
                if (IsNullOrEmpty(emailEntity.ID) == false)
                {
                    EmailDAL.LT_SYS_MSG_Notifications_UPDATE(emailEntity.ID.ToString(), "Sent", emailMessage);
                }
                // Reached only after Send returned and the status update did not throw.
                bOk = true;

            }
			catch (Exception ex)
            {
                if (IsNullOrEmpty(emailEntity.ID) == false)
                {
                    // The exception text becomes the stored failure reason; an exception thrown by
                    // the status update itself is not caught here and leaves the method.
                    EmailDAL.LT_SYS_MSG_Notifications_UPDATE(emailEntity.ID, "Failed", ex.Message);
                }

                LogMessage(ex);
                bOk = false;
            }
			finally
			{
				// Disposing the message also releases the file handles held by its attachments.
				emailClient.Dispose();
				smtpClient.Dispose();
			}

			return bOk;
        }



        /// <summary>Validates the email package before attempting to send a message.</summary>
        public static bool IsValidEmailPackage(LinkEmailEntity emailEntity)
        {
            // The flag starts true, and every failing check below sets it false without stopping,
            // so one call can write several failure statuses in turn.
            bool bOk = true;

            SmtpClient smtpClient = new SmtpClient();
			try
			{

				// EmailBody, EmailSubject, EmailTo, EmailCopy and EmailBCC are dereferenced
				// directly here. A null field throws into the catch, which logs it and returns
				// false.
				if (emailEntity.EmailBody.Length == 0 || emailEntity.EmailSubject.Length == 0)
				{
					// Unlike SendEmail, this writes the status without first checking that the
					// entity has an ID.
					EmailDAL.LT_SYS_MSG_Notifications_UPDATE(emailEntity.ID, "Failed", "Email not sent. Invalid Subject or Body");
					bOk = false;
				}

				// The mail is refused only when all three address fields are empty; any one
				// non-empty field is enough.
				if ((emailEntity.EmailTo.Length == 0) && (emailEntity.EmailCopy.Length == 0) && (emailEntity.EmailBCC.Length == 0))
				{
					EmailDAL.LT_SYS_MSG_Notifications_UPDATE(emailEntity.ID, "Failed", "Email not sent. At least, one email address is required.");
					bOk = false;
				}

				// if the 'to','cc','bcc','from' addresses are all valid
				foreach (string thisEmail in StringFunction.Split(emailEntity.EmailTo))
				{
					// Each address is checked on its own, so one bad entry fails the whole
					// package, even if the rest are valid.
					if (IsSingleEmailValid(thisEmail) == false)
					{
						EmailDAL.LT_SYS_MSG_Notifications_UPDATE(emailEntity.ID, "Failed", "Email 'TO' has an invalid email address.");
						bOk = false;
					}
				}
				foreach (string thisEmail in StringFunction.Split(emailEntity.EmailCopy))
				{
					if (IsSingleEmailValid(thisEmail) == false)
					{
						EmailDAL.LT_SYS_MSG_Notifications_UPDATE(emailEntity.ID, "Failed", "Email 'CC' has an invalid email address.");
						bOk = false;
					}
				}
				foreach (string thisEmail in StringFunction.Split(emailEntity.EmailBCC))
				{
					if (IsSingleEmailValid(thisEmail) == false)
					{
						EmailDAL.LT_SYS_MSG_Notifications_UPDATE(emailEntity.ID, "Failed", "Email 'BCC' has an invalid email address.");
						bOk = false;
					}
				}

				// A sender is optional; it is checked only when one is supplied.
				if (!IsNullOrEmpty(emailEntity.EmailFrom))
				{
					if (IsSingleEmailValid(emailEntity.EmailFrom) == false)
					{
						EmailDAL.LT_SYS_MSG_Notifications_UPDATE(emailEntity.ID, "Failed", "Email 'FROM' has an invalid email address.");
						bOk = false;
					}
				}

			}
			catch (Exception ex)
			{
				// Any exception, including one from a status update, is logged and turns the
				// result into false.
				LogMessage(ex);
				bOk = false;
			}
			finally
			{
				smtpClient.Dispose();
			}
			return bOk;
        }


        /// <summary>Emails the PDF report.</summary>
        public static void EmailPDFReport(ReporterEntity rpt, ReportParameterValuesEntity rpv)
        {
            // As in SendEmail, these are created outside the try so that the finally block
            // disposes them on every path.
            MailMessage emailClient = new MailMessage();
            SmtpClient smtpClient = new SmtpClient();
            string testEmailAddress = string.Empty;
            string emailMessage = string.Empty;

            try
            {

                // A failed check has already written a "Failed" or "Error" status for the report
                // email, so the method just returns.
                if (IsValidateEmailPackage(rpt, rpv) == false)
                {
                    return;
                }

                // The mode comes from the report entity rather than from configuration; any value
                // other than "live", in any letter case, sends only to the test address.
                if (rpt.EmailMode.ToLower() == "live") 
                {
                    // 1. TO - REQUIRED
                    foreach (string thisEmail in StringFunction.Split(rpv.EmailValues.EmailTo))
                    {
                        emailClient.To.Add(ValidateSingleEmailAddress(thisEmail));
                    }

                    // 2. cc - OPTIONAL
                    if ((rpv.EmailValues.EmailCC != null) && (rpv.EmailValues.EmailCC != string.Empty))
                    {
                        // CC and BCC are added only when present, because they are optional for
                        // report mail.
                        foreach (string thisEmail in StringFunction.Split(rpv.EmailValues.EmailCC))
                        {
                            emailClient.CC.Add(ValidateSingleEmailAddress(thisEmail));
                        }
                    }

                    // 3 BCC - OPTIONAL
                    if ((rpv.EmailValues.EmailBCC != null) && (rpv.EmailValues.EmailBCC != string.Empty))
                    {
                        foreach (string thisEmail in StringFunction.Split(rpv.EmailValues.EmailBCC))
                        {
                            emailClient.Bcc.Add(ValidateSingleEmailAddress(thisEmail));
                        }
                    }
                }
                else // use test email address
                {
                    // This changes the caller's rpv, so the prefixed subject is used for both the
                    // mail and the status message.
                    rpv.EmailValues.EmailSubject = string.Format("TEST EMAIL - {0}", rpv.EmailValues.EmailSubject);
                    // The test address is kept in this method-level variable so that the status
                    // message below can report where the mail actually went.
                    testEmailAddress = ConfigurationDAL.GetConfigurationRuleValue(LTBaseWebBLL.GetApplicationName(), rpv.CompanyID, "System.Test.EmailAddress");
                    foreach (string thisEmail in StringFunction.Split(testEmailAddress))
                    {
                        emailClient.To.Add(ValidateSingleEmailAddress(thisEmail));
                    }
                }


                if (IsNullOrEmpty(rpv.EmailValues.EmailFrom) == false)
                {
                    // The sender is normalised the same way as the recipients before it is wrapped
                    // in a MailAddress.
                    emailClient.From = new MailAddress(ValidateSingleEmailAddress(rpv.EmailValues.EmailFrom));
                }


                emailClient.Body = rpv.EmailValues.EmailBody;
                // Each report mail carries exactly one attachment, the file at AttachmentFilePath;
                // a missing file throws here and is recorded as "Error".
                emailClient.Attachments.Add(new Attachment(rpv.AttachmentValues.AttachmentFilePath));
                emailClient.IsBodyHtml = true;
                // Flattens line breaks in the subject to spaces, so the header stays on one line.
                emailClient.Subject = rpv.EmailValues.EmailSubject.Replace('\r', ' ').Replace('\n', ' ');

                // The status message differs by mode: live mode lists all three real recipient
                // lists, test mode lists only the test address.
                if (rpt.EmailMode.ToLower() == "live") 
                {
                    emailMessage = string.Format("{0} Mode: {1} User: {2}. Email sent to {3}. Subject: {4}"
                                    , System.DateTime.Now
                                    , rpt.EmailMode
                                    , rpv.UserName
                                    , string.Format("TO:{0} | CC:{1} | BCC:{2} ", rpv.EmailValues.EmailTo, rpv.EmailValues.EmailCC, rpv.EmailValues.EmailBCC)
                                    , rpv.EmailValues.EmailSubject);
                    
                }
                else
                {
                    emailMessage = string.Format("{0} Mode: {1} User: {2}. Email sent to {3}. Subject: {4}"
                                    , System.DateTime.Now
									, rpt.EmailMode
									, rpv.UserName
                                    , string.Format("TO:{0}", testEmailAddress)
									, rpv.EmailValues.EmailSubject);
                }
                // This is the same process-wide TLS setting as in SendEmail, applied before each
                // send.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                smtpClient.Send(emailClient);
                // "Sent" is written only after Send returns, so a send failure leaves this status
                // unwritten and falls through to "Error".
                EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Sent", emailMessage);

            }
            catch (Exception ex)
            {
                // The whole rpv is serialised into the log entry so that the failing request can
                // be rebuilt from the log.
                LogMessage(ex, Newtonsoft.Json.JsonConvert.SerializeObject(rpv));
                EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Error", ex.Message);
            }
            finally
            {
                emailClient.Dispose();
                smtpClient.Dispose();
            }
        }

        #endregion

        #region "Validate and reformat email addresses"


        /// <summary>Validates the report email package before attempting to send a message.</summary>
        public static bool IsValidateEmailPackage(ReporterEntity rpt, ReportParameterValuesEntity rpv)
        {
            // Mirrors IsValidEmailPackage, except that it writes statuses for the report email and
            // skips CC and BCC outside live mode.
            bool bOK = true;

            try
            {

                // A null body or subject throws here and is recorded as "Error" by the catch, not
                // as "Failed".
                if (rpv.EmailValues.EmailBody.Length == 0 || rpv.EmailValues.EmailSubject.Length == 0)
                {
                    EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Failed", "Email not sent. Invalid Subject or Body");
                    bOK = false;
                }

                // Because && short-circuits, EmailCC is read only when EmailTo is empty, and
                // EmailBCC only when both are empty.
                if ((rpv.EmailValues.EmailTo.Length == 0) && (rpv.EmailValues.EmailCC.Length == 0) && (rpv.EmailValues.EmailBCC.Length == 0))
                {
                    EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Failed", "Email not sent. At least, one email address is required.");
                    bOK = false;
                }

                // if the 'to','cc','bcc','from' addresses are all valid
                foreach (string thisEmail in StringFunction.Split(rpv.EmailValues.EmailTo))
                {
                    if (IsSingleEmailValid(thisEmail) == false)
                    {
                        EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Failed", "Email 'TO' has an invalid email address.");
                        bOK = false;
                    }
                }

                // CC and BCC are checked only in live mode, because test mode never sends to them.
                if ((rpv.EmailValues.EmailCC != null) && (rpv.EmailValues.EmailCC != string.Empty) && (rpt.EmailMode.ToLower() == "live"))
                {
                    foreach (string thisEmail in StringFunction.Split(rpv.EmailValues.EmailCC))
                    {
                        if (IsSingleEmailValid(thisEmail) == false)
                        {
                            EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Failed", "Email 'CC' has an invalid email address.");
                            bOK = false;
                        }
                    }
                }


                if ((rpv.EmailValues.EmailBCC != null) && (rpv.EmailValues.EmailBCC != string.Empty) && (rpt.EmailMode.ToLower() == "live"))
                {
                    foreach (string thisEmail in StringFunction.Split(rpv.EmailValues.EmailBCC))
                    {
                        if (IsSingleEmailValid(thisEmail) == false)
                        {
                            EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Failed", "Email 'BCC' has an invalid email address.");
                            bOK = false;
                        }
                    }
                }

                // The sender is optional and is checked only when supplied.
                if (!IsNullOrEmpty(rpv.EmailValues.EmailFrom))
                {
                    if (IsSingleEmailValid(rpv.EmailValues.EmailFrom) == false)
                    {
                        EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Failed", "Email 'FROM' has an invalid email address.");
                        bOK = false;
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception is logged with the serialised parameters, stored as "Error", and
                // makes the package invalid.
                LogMessage(ex, Newtonsoft.Json.JsonConvert.SerializeObject(rpv));
                EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Error", ex.Message);
                bOK = false;
            }

            // False when one or more checks failed; the status for each failure has already been
            // written.
            return bOK;
        }

        /// <summary>Checks the delimited string if all email addresses are valid.</summary>
        public static bool IsEmailValid(string emailAddresses)
        {
            // A list with no entries returns true, as does a list made only of blank entries.
            bool bIsValid = true;

            foreach (string thisEmail in StringFunction.Split(emailAddresses))
            {
                // Blank entries are skipped, e.g. a list made of one valid address and one blank
                // entry is still valid.
                if (thisEmail.Length > 0) // not blank
                {
                    // Any single unparseable entry makes the result false, e.g. one valid and one
                    // malformed address gives false.
                    if (IsSingleEmailValid(thisEmail) == false)
                    {
                        bIsValid = false;
                    }
                }
            }

            return bIsValid;
        }


        /// <summary>Check is email is valid or empty.</summary>
        internal static bool IsEmailValidOrEmpty(object email)
        {
            // Used for optional fields such as grid CC and BCC, where an absent value is
            // acceptable.
            bool bIsValid = false;
            try
            {
                // A null value or one whose text is empty counts as valid without being parsed.
                if ((email == null) ||
                    (email.ToString() == "") ||
                    (email.ToString() == string.Empty))
                {
                    bIsValid = true;
                }
                else
                {
                    // Non-empty text must pass the same per-address check as a required field.
                    return IsEmailValid(email.ToString());
                }
            }
            catch
            {
                // Covers any exception thrown while converting the value to text.
                bIsValid = false;
            }
            return bIsValid;
        }


        /// <summary>Returns value if the email address is valid.</summary>
        internal static string ValidateSingleEmailAddress(string email)
        {
            // The empty string is the result for any address that cannot be parsed, including
            // null.
            string emailOnly = string.Empty;
            try
            {
                emailOnly = new MailAddress(email.Trim()).ToString();
            }
            catch
            {
            }
            // Callers add this value straight to recipient collections, so they depend on earlier
            // validation having rejected bad input.
            return emailOnly;
        }

        /// <summary>Returns true if the email address is valid.</summary>
        private static bool IsSingleEmailValid(string email)
        {
            try
            {
                // The MailAddress constructor is the parser; the object is created only to see
                // whether it throws.
                new MailAddress(email);
                return true;
            }
            catch
            {
                // Null, empty and malformed strings all end here.
                return false;
            }
        }

        #endregion
    }

}
