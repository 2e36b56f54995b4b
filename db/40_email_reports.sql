-- E-mail notifications, reports, report e-mail queue and schedules (J13, J14, J15).
-- IDs are text holding GUIDs; T-SQL bit columns are integer 0/1. A ProcessSource of NULL on a queued
-- row or schedule means any processor may take it; otherwise only the processor with that ProcessSource.
SET search_path = dbo, public;
SET client_min_messages = warning;

DROP VIEW IF EXISTS LT_SYS_ReportEmail_vw, LT_SYS_ReportSchedule_vw CASCADE;

CREATE TABLE IF NOT EXISTS LT_SYS_MSG_Notifications (
    ID text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    ApplicationName text, ProcessSource text, CompanyID text,
    CreateDate timestamp NOT NULL DEFAULT localtimestamp,
    FromAddress text, ToAddress text, CopyAddress text, BlindAddress text,
    EmailSubject text, Body text, Reference text, EmailType text, AttachmentFilePath text,
    Status text NOT NULL DEFAULT 'Pending', StatusMessage text, SentDate timestamp,
    RetryAttempts integer NOT NULL DEFAULT 0, Comment text, UserModified text, DateModified timestamp);

CREATE TABLE IF NOT EXISTS LT_SYS_Reports (
    ID text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    ReportName text, ReportDescription text, MODULE text, Menu_Code text, LicenceGroup text,
    IsShowDataReport integer DEFAULT 0, Active integer DEFAULT 1,
    DateFrom integer DEFAULT 0, DateTo integer DEFAULT 0, TimeFrom integer DEFAULT 0, TimeTo integer DEFAULT 0,
    UserID integer DEFAULT 0, CompanyID_Active integer DEFAULT 0, DateFrom_Tag text, DateTo_Tag text,
    QueryScript text, EmailMode text /* filled by LT_SYS_Reports_Select */, Notes text, AllowCrystalViewer integer DEFAULT 0, AllowPDFViewer integer DEFAULT 1,
    FLD01_Active integer DEFAULT 0, FLD01_TAG text, FLD01_Script text, FLD01_Default text, FLD01_Type integer DEFAULT 0,
    FLD02_Active integer DEFAULT 0, FLD02_TAG text, FLD02_Script text, FLD02_Default text, FLD02_Type integer DEFAULT 0,
    FLD03_Active integer DEFAULT 0, FLD03_TAG text, FLD03_Script text, FLD03_Default text, FLD03_Type integer DEFAULT 0,
    FLD04_Active integer DEFAULT 0, FLD04_TAG text, FLD04_Script text, FLD04_Default text, FLD04_Type integer DEFAULT 0,
    FLD05_Active integer DEFAULT 0, FLD05_TAG text, FLD05_Script text, FLD05_Default text, FLD05_Type integer DEFAULT 0,
    FLD06_Active integer DEFAULT 0, FLD06_TAG text, FLD06_Script text, FLD06_Default text, FLD06_Type integer DEFAULT 0,
    FLD07_Active integer DEFAULT 0, FLD07_TAG text, FLD07_Script text, FLD07_Default text, FLD07_Type integer DEFAULT 0,
    FLD08_Active integer DEFAULT 0, FLD08_TAG text, FLD08_Script text, FLD08_Default text, FLD08_Type integer DEFAULT 0,
    FLD09_Active integer DEFAULT 0, FLD09_TAG text, FLD09_Script text, FLD09_Default text, FLD09_Type integer DEFAULT 0,
    FLD10_Active integer DEFAULT 0, FLD10_TAG text, FLD10_Script text, FLD10_Default text, FLD10_Type integer DEFAULT 0,
    FLD11_Active integer DEFAULT 0, FLD11_TAG text, FLD11_Script text, FLD11_Default text, FLD11_Type integer DEFAULT 0,
    FLD12_Active integer DEFAULT 0, FLD12_TAG text, FLD12_Script text, FLD12_Default text, FLD12_Type integer DEFAULT 0,
    FLD13_Active integer DEFAULT 0, FLD13_TAG text, FLD13_Script text, FLD13_Default text, FLD13_Type integer DEFAULT 0,
    FLD14_Active integer DEFAULT 0, FLD14_TAG text, FLD14_Script text, FLD14_Default text, FLD14_Type integer DEFAULT 0,
    FLD15_Active integer DEFAULT 0, FLD15_TAG text, FLD15_Script text, FLD15_Default text, FLD15_Type integer DEFAULT 0,
    UserModified text, DateModified timestamp);

-- Per-report settings read by LT_SYS_GetReportRulesValue_fx.
CREATE TABLE IF NOT EXISTS LT_SYS_ReportRules (
    ReportID text NOT NULL, Flag text NOT NULL, Value text, PRIMARY KEY (ReportID, Flag));

CREATE TABLE IF NOT EXISTS LT_SYS_ReportEmailSetup (
    ID text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    ReportID text NOT NULL REFERENCES LT_SYS_Reports ON DELETE CASCADE, Description text, DataScript text, DataExistsScript text,
    DocumentTemplateID text, IsDefault integer DEFAULT 0);

CREATE TABLE IF NOT EXISTS LT_SYS_Frequency (
    ID text PRIMARY KEY, Description text, RunInterval interval NOT NULL, Active integer DEFAULT 1);
INSERT INTO LT_SYS_Frequency (ID, Description, RunInterval) VALUES
    ('Daily', 'Daily', '1 day'), ('Weekly', 'Weekly', '7 days'), ('Monthly', 'Monthly', '1 month')
ON CONFLICT (ID) DO NOTHING;

CREATE TABLE IF NOT EXISTS LT_SYS_ReportSchedule (
    ID text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    CompanyID text, Description text, ReportID text REFERENCES LT_SYS_Reports ON DELETE CASCADE, FrequencyID text, EmailSubject text, EmailTo text,
    DateFromType text, DateFromOffset integer DEFAULT 0, DateToType text, DateToOffset integer DEFAULT 0,
    UserID text, CreatedByUserName text, ReportUserName text, EmailSendMode text, ReportEmailSetupID text,
    FLD01 text, FLD02 text, FLD03 text, FLD04 text, FLD05 text, FLD06 text, FLD07 text, FLD08 text,
    FLD09 text, FLD10 text, FLD11 text, FLD12 text, FLD13 text, FLD14 text, FLD15 text,
    ProcessSource text, LastRunDate timestamp, NextRunDate timestamp, Active integer DEFAULT 1,
    DateModified timestamp);

-- One row per batch of queued report e-mails.
CREATE TABLE IF NOT EXISTS LT_SYS_ReportEmailControl (
    ID text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    CompanyID text, ReportID text REFERENCES LT_SYS_Reports ON DELETE CASCADE, EmailSubject text, ReportEmailSetupID text, UserID text,
    ProcessSource text, DateCreated timestamp NOT NULL DEFAULT localtimestamp);

-- SourceID is the ID of the row the e-mail select script returned.
CREATE TABLE IF NOT EXISTS LT_SYS_ReportEmail (
    ID text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    ReportEmailControlID text NOT NULL REFERENCES LT_SYS_ReportEmailControl ON DELETE CASCADE, SourceID text, EmailSendMode text, UserName text,
    EmailTo text, EmailCC text, EmailBCC text, EmailBody text, EmailSourceReference text, EmailRecipientReference text,
    DateFrom timestamp, DateTo timestamp,
    FLD01 text, FLD02 text, FLD03 text, FLD04 text, FLD05 text, FLD06 text, FLD07 text, FLD08 text,
    FLD09 text, FLD10 text, FLD11 text, FLD12 text, FLD13 text, FLD14 text, FLD15 text,
    AttachmentSourcePrimaryKey text, AttachmentReference text, AttachmentDescription text,
    AttachmentModuleName text, AttachmentApplicationName text, AttachmentFileDescription text,
    Status text NOT NULL DEFAULT 'Queued', StatusMessage text, EmailSentDate timestamp,
    UserID text, UserModified text, DateModified timestamp);

-- Reports to export to PDF (and save as attachments) without e-mailing them.
CREATE TABLE IF NOT EXISTS LT_SYS_AttachmentFromReports (
    ID text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    ReportID text NOT NULL REFERENCES LT_SYS_Reports ON DELETE CASCADE, CompanyID text, UserName text, DateFrom timestamp, DateTo timestamp,
    FLD01 text, FLD02 text, FLD03 text, FLD04 text, FLD05 text, FLD06 text, FLD07 text, FLD08 text,
    FLD09 text, FLD10 text, FLD11 text, FLD12 text, FLD13 text, FLD14 text, FLD15 text,
    AttachmentSourcePrimaryKey text, AttachmentReference text, AttachmentDescription text,
    AttachmentModuleName text, AttachmentApplicationName text, AttachmentFileDescription text,
    DataExistsScript text, ProcessSource text, Status text NOT NULL DEFAULT 'Queued',
    DateCreated timestamp NOT NULL DEFAULT localtimestamp, DateProcessed timestamp);

CREATE VIEW LT_SYS_ReportEmail_vw AS
    SELECT e.*, c.CompanyID, c.ReportID, c.EmailSubject, NULL::text AS EmailFrom, c.ProcessSource,
           r.MODULE AS ApplicationName, s.DataExistsScript
    FROM LT_SYS_ReportEmail e
    JOIN LT_SYS_ReportEmailControl c ON c.ID = e.ReportEmailControlID
    LEFT JOIN LT_SYS_Reports r ON r.ID = c.ReportID
    LEFT JOIN LT_SYS_ReportEmailSetup s ON s.ID = c.ReportEmailSetupID;

-- DateFromType/DateToType is a date_trunc unit (day, week, month, year); the offset counts such
-- units from the start of the current one; with no unit the date is open (NULL). The e-mail select
-- script is the chosen setup's, else the report's default.
CREATE VIEW LT_SYS_ReportSchedule_vw AS
    SELECT s.*, r.MODULE AS ApplicationName, s.ReportUserName AS UserName,
           date_trunc(NULLIF(s.DateFromType, ''), localtimestamp) + s.DateFromOffset * ('1 ' || NULLIF(s.DateFromType, ''))::interval AS DateFrom,
           date_trunc(NULLIF(s.DateToType, ''), localtimestamp) + s.DateToOffset * ('1 ' || NULLIF(s.DateToType, ''))::interval AS DateTo,
           es.DataScript, es.DataExistsScript
    FROM LT_SYS_ReportSchedule s
    JOIN LT_SYS_Reports r ON r.ID = s.ReportID
    LEFT JOIN LATERAL (SELECT * FROM LT_SYS_ReportEmailSetup x WHERE x.ReportID = s.ReportID
                       ORDER BY (x.ID = s.ReportEmailSetupID) DESC, x.IsDefault DESC LIMIT 1) es ON true;

-- Notifications ------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION LT_SYS_MSG_Notifications_Select2(ApplicationName text, ProcessSource text DEFAULT NULL)
RETURNS SETOF LT_SYS_MSG_Notifications LANGUAGE sql AS $$
    SELECT * FROM LT_SYS_MSG_Notifications n
    WHERE n.Status = 'Pending'
      AND (n.ApplicationName IS NULL OR n.ApplicationName = $1)
      AND (n.ProcessSource IS NULL OR n.ProcessSource = $2)
    ORDER BY n.CreateDate;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_MSG_Notifications_UPDATE(ID text, Status text, StatusMessage text, UserID text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_MSG_Notifications n
    SET Status = $2, StatusMessage = $3, UserModified = $4, DateModified = localtimestamp,
        SentDate = CASE WHEN $2 = 'Sent' THEN localtimestamp ELSE n.SentDate END
    WHERE n.ID = $1;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_MSG_Notifications_Delete(ID text, UserID text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM LT_SYS_MSG_Notifications WHERE LT_SYS_MSG_Notifications.ID = $1;
$$;

-- Queues the welcome mail to a new user's own address; the user is found by LT_SYS_User_SelectByID
-- (db/20_security.sql).
CREATE OR REPLACE FUNCTION LT_SYS_SendNewUserRegistrationEmail(UserID text, CompanyID text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_SYS_MSG_Notifications (CompanyID, ToAddress, EmailSubject, Body, Reference, EmailType)
    SELECT $2, u.Email, 'New user registration',
           'Dear ' || COALESCE(NULLIF(u.Name, ''), u.UserName) || ',<br/><br/>A user account has been created for you. Your user name is <b>'
           || u.UserName || '</b>.', u.ID::text, 'NewUserRegistration'
    FROM LT_SYS_User_SelectByID($1) u WHERE COALESCE(u.Email, '') <> '';
$$;

-- Reports ------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION LT_SYS_GetReportRulesValue_fx(ReportID text, Flag text)
RETURNS text LANGUAGE sql AS $$
    SELECT COALESCE((SELECT r.Value FROM LT_SYS_ReportRules r WHERE r.ReportID = $1 AND r.Flag = $2), '');
$$;

CREATE OR REPLACE FUNCTION LT_SYS_GetReportID_fx2(ReportName text)
RETURNS text LANGUAGE sql AS $$
    SELECT COALESCE((SELECT r.ID FROM LT_SYS_Reports r WHERE lower(r.ReportName) = lower($1) LIMIT 1), '');
$$;

CREATE OR REPLACE FUNCTION LT_SYS_IsFrequencyActive_fx(FrequencyID text)
RETURNS integer LANGUAGE sql AS $$
    SELECT CASE WHEN EXISTS (SELECT 1 FROM LT_SYS_Frequency f WHERE f.ID = $1 AND f.Active = 1) THEN 1 ELSE 0 END;
$$;

-- The report by ID, or by report name when no ID is given. EmailMode is the company's
-- "System.Operating.Mode" configuration rule (db/10_core.sql); none set means test mode.
CREATE OR REPLACE FUNCTION LT_SYS_Reports_Select(ID text DEFAULT NULL, CompanyID text DEFAULT NULL, ApplicationName text DEFAULT NULL,
                                                 Username text DEFAULT NULL, ReportName text DEFAULT NULL)
RETURNS SETOF LT_SYS_Reports LANGUAGE plpgsql AS $$
DECLARE
    r LT_SYS_Reports;
BEGIN
    FOR r IN SELECT * FROM LT_SYS_Reports x
             WHERE (NULLIF($1, '') IS NOT NULL AND x.ID = $1) OR (NULLIF($1, '') IS NULL AND lower(x.ReportName) = lower($5))
    LOOP
        SELECT c.Value INTO r.EmailMode FROM LT_SYS_Configuration_vw c
        WHERE c.CompanyID = $2 AND c.RuleCode = 'System.Operating.Mode' AND c.ApplicationName = $3;
        RETURN NEXT r;
    END LOOP;
END;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Reports_List(ApplicationName text, CompanyID text DEFAULT NULL, Username text DEFAULT NULL,
                                               IncludeShowDataReports integer DEFAULT 0, LicenceGroup text DEFAULT NULL)
RETURNS TABLE(ID text, Description text) LANGUAGE sql AS $$
    SELECT r.ID, r.ReportDescription FROM LT_SYS_Reports r
    WHERE r.Active = 1 AND r.MODULE = $1 AND ($4 = 1 OR r.IsShowDataReport = 0)
      AND ($5 IS NULL OR r.LicenceGroup = $5)
    ORDER BY r.ReportDescription;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Reports_Update3(ID text, UserID text, Notes text)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_Reports SET Notes = $3, UserModified = $2, DateModified = localtimestamp WHERE LT_SYS_Reports.ID = $1;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_ReportEmailSetup_SELECT(ReportID text, ApplicationName text DEFAULT NULL, UserName text DEFAULT NULL)
RETURNS SETOF LT_SYS_ReportEmailSetup LANGUAGE sql AS $$
    SELECT * FROM LT_SYS_ReportEmailSetup s WHERE s.ReportID = $1 ORDER BY s.IsDefault DESC, s.Description;
$$;

-- Schedules ----------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION LT_SYS_ReportSchedule_UPDATE(ID text, CompanyID text, Description text, ReportID text, FrequencyID text,
    EmailSubject text, DateFromType text, DateFromOffset integer, DateToType text, DateToOffset integer, NextRunDate timestamp,
    Active integer, UserID text, EmailSendMode text, ReportUserName text, ReportEmailSetupID text, EmailTo text,
    FLD01 text DEFAULT NULL, FLD02 text DEFAULT NULL, FLD03 text DEFAULT NULL, FLD04 text DEFAULT NULL, FLD05 text DEFAULT NULL,
    FLD06 text DEFAULT NULL, FLD07 text DEFAULT NULL, FLD08 text DEFAULT NULL, FLD09 text DEFAULT NULL, FLD10 text DEFAULT NULL,
    FLD11 text DEFAULT NULL, FLD12 text DEFAULT NULL, FLD13 text DEFAULT NULL, FLD14 text DEFAULT NULL, FLD15 text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_SYS_ReportSchedule AS s (ID, CompanyID, Description, ReportID, FrequencyID, EmailSubject, DateFromType,
        DateFromOffset, DateToType, DateToOffset, NextRunDate, Active, UserID, CreatedByUserName, EmailSendMode, ReportUserName,
        ReportEmailSetupID, EmailTo, FLD01, FLD02, FLD03, FLD04, FLD05, FLD06, FLD07, FLD08, FLD09, FLD10, FLD11, FLD12, FLD13,
        FLD14, FLD15, DateModified)
    VALUES (COALESCE(NULLIF($1, ''), gen_random_uuid()::text), $2, $3, $4, $5, $6, NULLIF($7, ''), $8, NULLIF($9, ''), $10, $11, $12, $13, $13, $14,
        $15, NULLIF($16, ''), $17, $18, $19, $20, $21, $22, $23, $24, $25, $26, $27, $28, $29, $30, $31, $32, localtimestamp)
    ON CONFLICT (ID) DO UPDATE SET CompanyID = EXCLUDED.CompanyID, Description = EXCLUDED.Description,
        ReportID = EXCLUDED.ReportID, FrequencyID = EXCLUDED.FrequencyID, EmailSubject = EXCLUDED.EmailSubject,
        DateFromType = EXCLUDED.DateFromType, DateFromOffset = EXCLUDED.DateFromOffset, DateToType = EXCLUDED.DateToType,
        DateToOffset = EXCLUDED.DateToOffset, NextRunDate = EXCLUDED.NextRunDate, Active = EXCLUDED.Active,
        UserID = EXCLUDED.UserID, EmailSendMode = EXCLUDED.EmailSendMode, ReportUserName = EXCLUDED.ReportUserName,
        ReportEmailSetupID = EXCLUDED.ReportEmailSetupID, EmailTo = EXCLUDED.EmailTo,
        FLD01 = EXCLUDED.FLD01, FLD02 = EXCLUDED.FLD02, FLD03 = EXCLUDED.FLD03, FLD04 = EXCLUDED.FLD04, FLD05 = EXCLUDED.FLD05,
        FLD06 = EXCLUDED.FLD06, FLD07 = EXCLUDED.FLD07, FLD08 = EXCLUDED.FLD08, FLD09 = EXCLUDED.FLD09, FLD10 = EXCLUDED.FLD10,
        FLD11 = EXCLUDED.FLD11, FLD12 = EXCLUDED.FLD12, FLD13 = EXCLUDED.FLD13, FLD14 = EXCLUDED.FLD14, FLD15 = EXCLUDED.FLD15,
        DateModified = localtimestamp;
$$;

-- The active schedules that are due, for reports of this application; each one returned is moved
-- on to its next run by its frequency.
CREATE OR REPLACE FUNCTION LT_SYS_ReportSchedule_ProcessList(ApplicationName text, ProcessSource text DEFAULT NULL)
RETURNS SETOF LT_SYS_ReportSchedule_vw LANGUAGE plpgsql AS $$
DECLARE
    ids text[];
BEGIN
    SELECT array_agg(v.ID) INTO ids FROM LT_SYS_ReportSchedule_vw v
    WHERE v.Active = 1 AND v.ApplicationName = $1 AND (v.ProcessSource IS NULL OR v.ProcessSource = $2)
      AND COALESCE(v.NextRunDate, localtimestamp) <= localtimestamp AND LT_SYS_IsFrequencyActive_fx(v.FrequencyID) = 1;
    RETURN QUERY SELECT * FROM LT_SYS_ReportSchedule_vw v WHERE v.ID = ANY (ids);
    UPDATE LT_SYS_ReportSchedule s SET LastRunDate = localtimestamp,
        NextRunDate = localtimestamp + (SELECT f.RunInterval FROM LT_SYS_Frequency f WHERE f.ID = s.FrequencyID)
    WHERE s.ID = ANY (ids);
END;
$$;

-- Report e-mail queue ------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION LT_SYS_ReportEmailControl_INSERT(CompanyID text, ReportID text, EmailSubject text,
                                                            ReportEmailSetupID text DEFAULT NULL, UserID text DEFAULT NULL)
RETURNS TABLE(ID text) LANGUAGE sql AS $$
    INSERT INTO LT_SYS_ReportEmailControl (CompanyID, ReportID, EmailSubject, ReportEmailSetupID, UserID)
    VALUES ($1, $2, $3, NULLIF($4, ''), $5) RETURNING LT_SYS_ReportEmailControl.ID;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_ReportEmail_Insert(UserID text, ReportEmailControlID text, EmailSendMode text, ID text,
    EmailBody text, EmailTo text, EmailCC text, EmailBCC text, EmailSourceReference text, EmailRecipientReference text,
    FLD01 text, FLD02 text, FLD03 text, FLD04 text, FLD05 text, FLD06 text, FLD07 text, FLD08 text,
    FLD09 text, FLD10 text, FLD11 text, FLD12 text, FLD13 text, FLD14 text, FLD15 text, Username text,
    AttachmentSourcePrimaryKey text, AttachmentReference text, AttachmentDescription text, AttachmentModuleName text,
    AttachmentApplicationName text, AttachmentFileDescription text,
    DateFrom timestamp DEFAULT NULL, DateTo timestamp DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_SYS_ReportEmail (UserID, ReportEmailControlID, EmailSendMode, SourceID, EmailBody, EmailTo, EmailCC, EmailBCC,
        EmailSourceReference, EmailRecipientReference, FLD01, FLD02, FLD03, FLD04, FLD05, FLD06, FLD07, FLD08, FLD09, FLD10,
        FLD11, FLD12, FLD13, FLD14, FLD15, UserName, AttachmentSourcePrimaryKey, AttachmentReference, AttachmentDescription,
        AttachmentModuleName, AttachmentApplicationName, AttachmentFileDescription, DateFrom, DateTo)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18, $19, $20, $21, $22, $23, $24,
        $25, $26, $27, $28, $29, $30, $31, $32, $33, $34);
$$;

CREATE OR REPLACE FUNCTION LT_SYS_ReportEmail_UpdateStatus(ID text, Status text, StatusMessage text, UserID text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_ReportEmail e
    SET Status = $2, StatusMessage = $3, UserModified = $4, DateModified = localtimestamp,
        EmailSentDate = CASE WHEN $2 = 'Sent' THEN localtimestamp ELSE e.EmailSentDate END
    WHERE e.ID = $1;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_ReportEmail_GetQueueList(ApplicationName text, ProcessSource text DEFAULT NULL)
RETURNS SETOF LT_SYS_ReportEmail_vw LANGUAGE sql AS $$
    SELECT * FROM LT_SYS_ReportEmail_vw v
    WHERE v.Status = 'Queued' AND v.ApplicationName = $1 AND (v.ProcessSource IS NULL OR v.ProcessSource = $2)
    ORDER BY v.ReportEmailControlID, v.ID;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_ReportEmail_SelectByID(ID text, UserID text DEFAULT NULL)
RETURNS SETOF LT_SYS_ReportEmail_vw LANGUAGE sql AS $$
    SELECT * FROM LT_SYS_ReportEmail_vw v WHERE v.ID = $1;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_AttachmentFromReports_GetQueueList(ApplicationName text, ProcessSource text DEFAULT NULL)
RETURNS SETOF LT_SYS_AttachmentFromReports LANGUAGE sql AS $$
    SELECT q.* FROM LT_SYS_AttachmentFromReports q JOIN LT_SYS_Reports r ON r.ID = q.ReportID
    WHERE q.Status = 'Queued' AND r.MODULE = $1 AND (q.ProcessSource IS NULL OR q.ProcessSource = $2)
    ORDER BY q.DateCreated;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_AttachmentFromReports_Finalize(ID text)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_AttachmentFromReports q SET Status = 'Processed', DateProcessed = localtimestamp WHERE q.ID = $1;
$$;

-- Demo data for example/: report Example.rpt e-mailed to one customer by a daily schedule that only
-- the process source 'Example' runs, for company EX01 in live mode.
INSERT INTO LT_SYS_Reports (ID, ReportName, ReportDescription, MODULE, DateFrom, DateTo, CompanyID_Active, FLD01_Active, FLD01_TAG)
VALUES ('00000000-0000-0000-0000-00000000e001', 'Example.rpt', 'Example sales report', 'LinkWeb', 1, 1, 1, 1, 'Region')
ON CONFLICT (ID) DO NOTHING;
INSERT INTO LT_SYS_ReportEmailSetup (ID, ReportID, Description, IsDefault, DataScript)
VALUES ('00000000-0000-0000-0000-00000000e002', '00000000-0000-0000-0000-00000000e001', 'Example customers', 1, $s$SELECT '1' AS ID,
    'customer@cyrino.test' AS EmailTo, '' AS EmailCC, '' AS EmailBCC, '<p>Your {@FLD01Tag} {@FLD01} sales report is attached.</p>' AS EmailBody,
    'Example' AS EmailSourceReference, '1' AS EmailRecipientReference, '{@UserName}' AS UserID, '' AS Status,
    CAST('{@DateFrom}' AS timestamp) AS DateFrom, CAST('{@DateTo}' AS timestamp) AS DateTo, '{@FLD01}' AS FLD01,
    NULL AS FLD02, NULL AS FLD03, NULL AS FLD04, NULL AS FLD05, NULL AS FLD06, NULL AS FLD07, NULL AS FLD08, NULL AS FLD09,
    NULL AS FLD10, NULL AS FLD11, NULL AS FLD12, NULL AS FLD13, NULL AS FLD14, NULL AS FLD15, NULL AS AttachmentSourcePrimaryKey,
    NULL AS AttachmentReference, NULL AS AttachmentDescription, NULL AS AttachmentModuleName, NULL AS AttachmentApplicationName,
    NULL AS AttachmentFileDescription$s$)
ON CONFLICT (ID) DO NOTHING;
INSERT INTO LT_SYS_ReportSchedule (ID, CompanyID, Description, ReportID, FrequencyID, EmailSubject, DateFromType, DateFromOffset,
    DateToType, DateToOffset, UserID, ReportUserName, FLD01, ProcessSource)
VALUES ('00000000-0000-0000-0000-00000000e003', 'EX01', 'Example daily sales', '00000000-0000-0000-0000-00000000e001', 'Daily',
    'Example sales report', 'month', -1, 'month', 0, 'Admin', 'Admin', 'North', 'Example')
ON CONFLICT (ID) DO NOTHING;
WITH m AS (INSERT INTO LT_SYS_ConfigurationMaster (ApplicationName, CompanyID) SELECT 'LinkWeb', 'EX01'
           WHERE NOT EXISTS (SELECT 1 FROM LT_SYS_ConfigurationMaster WHERE ApplicationName = 'LinkWeb' AND CompanyID = 'EX01') RETURNING ID),
     d AS (INSERT INTO LT_SYS_ConfigurationDetail (ConfigurationMasterID, ModuleID) SELECT ID, 'System' FROM m RETURNING ID)
INSERT INTO LT_SYS_ConfigurationRule (ConfigurationDetailID, RuleCode, Value)
SELECT ID, 'System.Operating.Mode', 'Live' FROM d UNION ALL SELECT ID, 'System.Test.EmailAddress', 'tester@cyrino.test' FROM d;
