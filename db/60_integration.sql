-- Integration (process maintenance, web API calls, file exports, AR submit, API authorisation, FTP rules),
-- replication, POS station and global configuration, and the payroll bank file: the objects IntegrationDAL,
-- ReplicationDAL, POSUtilitiesDAL, SecurityDAL.BuildStationConfiguration and PayrollDAL call.
-- Conventions: see the top of 00_compat.sql. Re-runnable.
SET search_path = dbo, public;

-- Background processes a host starts per source (e.g. the scheduler service), with their timing.
CREATE TABLE IF NOT EXISTS LT_SYS_ProcessMaintenance
(
    ProcessSource text NOT NULL,
    Code text NOT NULL,
    FrequencyInSeconds integer NOT NULL DEFAULT 60,
    StartingAt timestamp,
    EndingAt timestamp,
    Enabled integer NOT NULL DEFAULT 1,
    Status text,
    DateUpdated timestamp,
    PRIMARY KEY (ProcessSource, Code)
);

-- Enabled processes of the source that are not running and whose window has not ended.
CREATE OR REPLACE FUNCTION LT_SYS_ProcessMaintenance_GetProcessesToStart(ProcessSource text)
RETURNS TABLE (Code text, FrequencyInSeconds integer, StartingAt timestamp, EndingAt timestamp, Enabled boolean)
LANGUAGE sql STABLE AS $$
    SELECT p.Code, p.FrequencyInSeconds, p.StartingAt, p.EndingAt, p.Enabled::boolean
    FROM LT_SYS_ProcessMaintenance p
    WHERE p.ProcessSource = $1 AND p.Enabled = 1 AND p.Status IS DISTINCT FROM 'Start'
      AND (p.EndingAt IS NULL OR p.EndingAt > localtimestamp)
    ORDER BY p.Code
$$;

-- Action Start (the host started the source's processes) or Stop.
CREATE OR REPLACE FUNCTION LT_SYS_ProcessMaintenance_StatusUpdate(Action text, ProcessSource text)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    IF $1 IS NULL OR $1 NOT IN ('Start', 'Stop') THEN
        RAISE EXCEPTION 'Unknown process maintenance action: %', $1;
    END IF;
    UPDATE LT_SYS_ProcessMaintenance p SET Status = $1, DateUpdated = localtimestamp WHERE p.ProcessSource = $2;
END $$;

-- Integrations set up per company and application; their rules are LT_SYS_IntegrationRules (10_core.sql).
CREATE TABLE IF NOT EXISTS LT_SYS_Integration
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    CompanyID text NOT NULL,
    ApplicationName text NOT NULL,
    IntegrationCode text NOT NULL,
    Description text,
    Module text,
    ModuleGroup text,
    ProcessMaintenanceCode text,
    Active integer NOT NULL DEFAULT 1
);

-- Active integrations of the application, of one process when ProcessMaintenanceCode is given (the caller
-- carries ProcessSource itself; UserID is not used).
CREATE OR REPLACE FUNCTION LT_SYS_Integration_Select2(ApplicationName text, ProcessSource text DEFAULT NULL,
    ProcessMaintenanceCode text DEFAULT NULL, UserID text DEFAULT NULL)
RETURNS TABLE (ID uuid, CompanyID text, ApplicationName text, IntegrationCode text, Description text, Module text,
    ModuleGroup text, Active integer)
LANGUAGE sql STABLE AS $$
    SELECT i.ID, i.CompanyID, i.ApplicationName, i.IntegrationCode, i.Description, i.Module, i.ModuleGroup, i.Active
    FROM LT_SYS_Integration i
    WHERE i.ApplicationName = $1 AND i.Active = 1 AND (coalesce($3, '') = '' OR i.ProcessMaintenanceCode = $3)
    ORDER BY i.CompanyID, i.IntegrationCode
$$;

-- The link API: a JSON request {"Action": ...}; "Lookup" lists the integrations of "ApplicationName" as
-- {"Lookup": [{"ID", "Description", "Active"}]}. Bad JSON or an unknown action is an error.
CREATE OR REPLACE FUNCTION LT_SYS_Integration_WebAPI_NorvoTix_Process(inputJSON text)
RETURNS TABLE (outputJSON text) LANGUAGE plpgsql AS $$
DECLARE
    req json := $1::json;
BEGIN
    IF req->>'Action' = 'Lookup' THEN
        RETURN QUERY SELECT json_build_object('Lookup', coalesce(json_agg(json_build_object('ID', i.ID,
            'Description', i.Description, 'Active', i.Active = 1) ORDER BY i.Description), '[]'))::text
            FROM LT_SYS_Integration i WHERE i.ApplicationName = req->>'ApplicationName';
    ELSE
        RAISE EXCEPTION 'Unknown Action: %', coalesce(req->>'Action', '(none)');
    END IF;
END $$;

-- API calls waiting to be made (Status Pending), then Completed or Error.
CREATE TABLE IF NOT EXISTS LT_SYS_Integration_WebAPI
(
    APIID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    CompanyID text NOT NULL,
    ProcessSource text,
    ApplicationName text,
    RecordID text,
    IntegrationRuleID text,
    ModuleConfigurationID text,
    RuleCode text,
    APIURL text,
    Timeout integer,
    DelayBetweenAPICalls integer,
    AuthorizationMethod text,
    AuthorizationConsumerKey text,
    AuthorizationConsumerSecret text,
    AuthorizationTokenSecret text,
    AuthorizationAccessToken text,
    AuthorizationRealm text,
    RequestMethod text,
    RequestBody text,
    RequestBodyContentType text,
    RequestHeader text,
    RequestParameter text,
    Status text NOT NULL DEFAULT 'Pending',
    Response text,
    Data text,
    APIProcessingTime numeric,
    Message text,
    LogData text,
    DateProcessed timestamp
);

CREATE OR REPLACE FUNCTION LT_SYS_Integration_WebAPI_Select(CompanyID text, ProcessSource text, ApplicationName text)
RETURNS SETOF LT_SYS_Integration_WebAPI LANGUAGE sql STABLE AS $$
    SELECT * FROM LT_SYS_Integration_WebAPI a
    WHERE a.CompanyID = $1 AND a.ProcessSource = $2 AND a.ApplicationName = $3 AND a.Status = 'Pending'
    ORDER BY a.RuleCode, a.RecordID
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Integration_WebAPI_Finalise(APIID text, ProcessSource text DEFAULT NULL,
    RecordID text DEFAULT NULL, IntegrationRuleID text DEFAULT NULL, ModuleConfigurationID text DEFAULT NULL,
    Response text DEFAULT NULL, Data text DEFAULT NULL, APIProcessingTime numeric DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_Integration_WebAPI a SET Status = 'Completed', Response = $6, Data = $7, APIProcessingTime = $8,
        DateProcessed = localtimestamp
    WHERE a.APIID::text = lower($1)
$$;

-- T1 is the response; CFD labels it and is not kept.
CREATE OR REPLACE FUNCTION LT_SYS_Integration_WebAPI_Error(APIID text, ProcessSource text DEFAULT NULL,
    RecordID text DEFAULT NULL, IntegrationRuleID text DEFAULT NULL, ModuleConfigurationID text DEFAULT NULL,
    Message text DEFAULT NULL, LogData text DEFAULT NULL, T1 text DEFAULT NULL, CFD text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_Integration_WebAPI a SET Status = 'Error', Message = $6, LogData = $7, Response = $8,
        DateProcessed = localtimestamp
    WHERE a.APIID::text = lower($1)
$$;

-- The access code an API authorisation flow returned, kept as the integration's AccessCode rule.
CREATE OR REPLACE FUNCTION LT_SYS_Integration_WebAPI_AccessCode_Update(companyID text, IntegrationID text,
    AccessCode text, UserID text DEFAULT NULL)
RETURNS void LANGUAGE plpgsql AS $$
DECLARE
    code text;
BEGIN
    SELECT i.IntegrationCode INTO code FROM LT_SYS_Integration i WHERE i.ID::text = lower($2) AND i.CompanyID = $1;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Integration % is not set up for company %', $2, $1;
    END IF;
    UPDATE LT_SYS_IntegrationRules r SET Value = $3 WHERE r.CompanyID = $1 AND r.IntegrationCode = code AND r.RuleCode = 'AccessCode';
    IF NOT FOUND THEN
        INSERT INTO LT_SYS_IntegrationRules (CompanyID, IntegrationCode, RuleCode, RuleDescription, Value, ValueType)
        VALUES ($1, code, 'AccessCode', 'API access code', $3, 'Text');
    END IF;
END $$;

-- Percent-encodes a value for a URL query: every UTF-8 byte but A-Z a-z 0-9 - . _ ~ (RFC 3986).
CREATE OR REPLACE FUNCTION url_encode(value text) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS $$
    SELECT coalesce(string_agg(CASE WHEN chr(b) ~ '^[A-Za-z0-9._~-]$' THEN chr(b) ELSE '%' || upper(lpad(to_hex(b), 2, '0')) END, '' ORDER BY i), '')
    FROM convert_to($1, 'UTF8') AS v, generate_series(0, octet_length(v) - 1) AS i, get_byte(v, i) AS b
$$;

-- OAuth 2 authorisation address from the integration's rules AuthorisationURL, ClientID and RedirectURL;
-- NULL when one is missing.
CREATE OR REPLACE FUNCTION LT_SYS_GetIntegrationAuthorisationURL_fx(CompanyID text, IntegrationCode text)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT max(r.Value) FILTER (WHERE r.RuleCode = 'AuthorisationURL') || '?response_type=code&client_id='
        || url_encode(max(r.Value) FILTER (WHERE r.RuleCode = 'ClientID')) || '&redirect_uri='
        || url_encode(max(r.Value) FILTER (WHERE r.RuleCode = 'RedirectURL'))
    FROM LT_SYS_IntegrationRules r WHERE r.CompanyID = $1 AND r.IntegrationCode = $2
$$;

-- The rules of a company's FTP upload integration, for the company only under its own name.
CREATE OR REPLACE FUNCTION LT_LIC_FTPUploadIntegrationRule_List(CompanyID text, CompanyName text, IntegrationCode text)
RETURNS TABLE (RuleCode text, RuleValue text) LANGUAGE sql STABLE AS $$
    SELECT r.RuleCode, r.Value FROM LT_SYS_IntegrationRules r
    JOIN LT_SYS_Company c ON c.CompanyID = r.CompanyID AND c.CompanyName = $2
    WHERE r.CompanyID = $1 AND r.IntegrationCode = $3
    ORDER BY r.RuleCode
$$;

-- Files to export (Status Pending, then Completed or Error); the named procedure makes each file's content.
CREATE TABLE IF NOT EXISTS LT_SYS_Integration_FileExport
(
    RecordID text NOT NULL,
    IntegrationRuleID text NOT NULL,
    ModuleConfigurationID text,
    CompanyID text NOT NULL,
    ApplicationName text NOT NULL,
    Reference text,
    Description text,
    FileName text,
    FileExtension text,
    FileDataProcedureName text,
    SourceModule text,
    SourceID text,
    EncryptionKeyFileName text,
    EncryptionMethod text,
    FTPAddress text,
    FTPUsername text,
    FTPPassword text,
    EmailAddress text,
    EmailSubject text,
    EmailBody text,
    SaveFileLocation text,
    Status text NOT NULL DEFAULT 'Pending',
    Data text,
    Message text,
    FTPCompleted integer NOT NULL DEFAULT 0,
    FTPMessage text,
    FileSaveCompleted integer NOT NULL DEFAULT 0,
    FileSaveMessage text,
    PRIMARY KEY (RecordID, IntegrationRuleID)
);

CREATE OR REPLACE FUNCTION LT_SYS_Integration_FileExport_SELECT(CompanyID text, ApplicationName text)
RETURNS SETOF LT_SYS_Integration_FileExport LANGUAGE sql STABLE AS $$
    SELECT * FROM LT_SYS_Integration_FileExport e
    WHERE e.CompanyID = $1 AND e.ApplicationName = $2 AND e.Status = 'Pending'
    ORDER BY e.Reference, e.RecordID
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Integration_FileExport_Finalise(RecordID text, IntegrationRuleID text,
    ModuleConfigurationID text DEFAULT NULL, Data text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_Integration_FileExport e SET Status = 'Completed', Data = $4, Message = NULL
    WHERE e.RecordID = $1 AND e.IntegrationRuleID = $2
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Integration_FileExport_Error(RecordID text, IntegrationRuleID text,
    ModuleConfigurationID text DEFAULT NULL, Message text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_Integration_FileExport e SET Status = 'Error', Message = $4
    WHERE e.RecordID = $1 AND e.IntegrationRuleID = $2
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Integration_FileExport_FinaliseFTP(RecordID text, IntegrationRuleID text,
    FTPCompleted integer, FTPMessage text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_Integration_FileExport e SET FTPCompleted = $3, FTPMessage = $4
    WHERE e.RecordID = $1 AND e.IntegrationRuleID = $2
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Integration_FileExport_FinaliseFileSave(RecordID text, IntegrationRuleID text,
    FileSaveCompleted integer, FileSaveMessage text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_Integration_FileExport e SET FileSaveCompleted = $3, FileSaveMessage = $4
    WHERE e.RecordID = $1 AND e.IntegrationRuleID = $2
$$;

-- Accounts receivable transactions; submitting one moves it from Draft to Submitted.
CREATE TABLE IF NOT EXISTS LT_SYS_AccountsReceivableTransaction
(
    ID text PRIMARY KEY,
    CompanyID text,
    Reference text,
    Amount numeric(18, 2),
    Status text NOT NULL DEFAULT 'Draft',
    SubmittedBy text,
    DateSubmitted timestamp
);

CREATE OR REPLACE FUNCTION LT_SYS_AccountsReceivableTransaction_SUBMIT(TransactionID text, UserID text)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    UPDATE LT_SYS_AccountsReceivableTransaction t SET Status = 'Submitted', SubmittedBy = $2, DateSubmitted = localtimestamp
    WHERE t.ID = $1 AND t.Status = 'Draft';
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Transaction % is not a draft transaction', $1;
    END IF;
END $$;

-- Payroll: the lines of a bank pay submission.
CREATE TABLE IF NOT EXISTS LT_PAY_BankPaySubmissionDetail
(
    ID text PRIMARY KEY,
    BankPaySubmissionID text NOT NULL,
    BankCode text,
    EmployeeID text,
    AccountNumber text,
    AccountName text,
    Amount numeric(18, 2) NOT NULL DEFAULT 0
);

-- An export's FileDataProcedureName: the bank file of submission RecordID, one CSV line per payment.
CREATE OR REPLACE FUNCTION LT_PAY_BankPaySubmission_FileData(RecordID text)
RETURNS TABLE (FileContent text) LANGUAGE sql STABLE AS $$
    SELECT coalesce(string_agg(concat_ws(',', d.BankCode, d.AccountNumber, d.AccountName, d.Amount::text), E'\n' ORDER BY d.ID), '')
    FROM LT_PAY_BankPaySubmissionDetail d WHERE d.BankPaySubmissionID = $1
$$;

-- Replication: servers and the connections that copy data from a source server to a destination.
CREATE TABLE IF NOT EXISTS LT_REPL_Servers
(
    ID text PRIMARY KEY,
    CompanyID text NOT NULL,
    ServerName text NOT NULL,
    DatabaseName text
);

CREATE TABLE IF NOT EXISTS LT_REPL_ServerConnections
(
    ID text PRIMARY KEY,
    SourceServerID text NOT NULL REFERENCES LT_REPL_Servers (ID),
    DestinationServerID text NOT NULL REFERENCES LT_REPL_Servers (ID),
    Active integer NOT NULL DEFAULT 1,
    Status text,
    ProcessedBy text,
    DateProcessed timestamp
);

-- 'Configured' when the company has an active connection between two of its servers, else 'Not Configured'.
CREATE OR REPLACE FUNCTION LT_REPL_GetReplicationConfigurationStatus_fx(CompanyID text) RETURNS text LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN EXISTS (SELECT 1 FROM LT_REPL_ServerConnections c
                             JOIN LT_REPL_Servers s ON c.SourceServerID = s.ID
                             JOIN LT_REPL_Servers d ON c.DestinationServerID = d.ID
                             WHERE c.Active = 1 AND s.CompanyID = $1 AND d.CompanyID = $1)
                THEN 'Configured' ELSE 'Not Configured' END
$$;

CREATE OR REPLACE FUNCTION LT_REPL_ServerConnections_PROCESS(ID text, UserID text)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    UPDATE LT_REPL_ServerConnections c SET Status = 'Processed', ProcessedBy = $2, DateProcessed = localtimestamp
    WHERE c.ID = $1 AND c.Active = 1;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Replication connection % is not active', $1;
    END IF;
END $$;

-- Changed rows waiting to go out over a connection (DateExported NULL).
CREATE TABLE IF NOT EXISTS LT_REPL_DATA_Export
(
    ID bigserial PRIMARY KEY,
    ServerConnectionID text NOT NULL REFERENCES LT_REPL_ServerConnections (ID),
    TableName text NOT NULL,
    RecordID text NOT NULL,
    RecordData text,
    ExportedBy text,
    DateExported timestamp
);

-- The connection's waiting rows, marked exported.
CREATE OR REPLACE FUNCTION LT_REPL_DATA_Export_Select(ID text, UserID text)
RETURNS TABLE ("ID" bigint, "TableName" text, "RecordID" text, "RecordData" text) LANGUAGE sql AS $$
    UPDATE LT_REPL_DATA_Export e SET ExportedBy = $2, DateExported = localtimestamp
    WHERE e.ServerConnectionID = $1 AND e.DateExported IS NULL
    RETURNING e.ID, e.TableName, e.RecordID, e.RecordData
$$;

-- Rows received from another server: the latest data of each table row.
CREATE TABLE IF NOT EXISTS LT_REPL_DATA_Import
(
    TableName text NOT NULL,
    RecordID text NOT NULL,
    RecordData text,
    FileName text,
    ImportedBy text,
    DateImported timestamp NOT NULL DEFAULT localtimestamp,
    PRIMARY KEY (TableName, RecordID)
);

-- Import files and batches as received, by import control ID.
CREATE TABLE IF NOT EXISTS LT_REPL_DATA_ImportFile
(
    ID bigserial PRIMARY KEY,
    ImportControlID text NOT NULL,
    FileName text,
    XMLData text,
    CreatedBy text,
    DateCreated timestamp NOT NULL DEFAULT localtimestamp
);

-- xmlData is an exported DataSet's XML (NewDataSet/Table rows); of a row changed more than once, its last data counts.
CREATE OR REPLACE FUNCTION LT_REPL_DATA_Import_PROCESS(xmlData text, userID text, fileName text DEFAULT NULL)
RETURNS TABLE (retValue text) LANGUAGE plpgsql AS $$
DECLARE
    n integer;
BEGIN
    INSERT INTO LT_REPL_DATA_Import AS i (TableName, RecordID, RecordData, FileName, ImportedBy)
    SELECT DISTINCT ON (x.TableName, x.RecordID) x.TableName, x.RecordID, x.RecordData, $3, $2
    FROM XMLTABLE('/*/Table' PASSING CAST($1 AS xml) COLUMNS Seq FOR ORDINALITY, TableName text PATH 'TableName',
        RecordID text PATH 'RecordID', RecordData text PATH 'RecordData') AS x
    ORDER BY x.TableName, x.RecordID, x.Seq DESC
    ON CONFLICT (TableName, RecordID) DO UPDATE SET RecordData = EXCLUDED.RecordData, FileName = EXCLUDED.FileName,
        ImportedBy = EXCLUDED.ImportedBy, DateImported = localtimestamp;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN QUERY SELECT format('%s record(s) imported from %s', n, coalesce($3, 'XML'));
END $$;

CREATE OR REPLACE FUNCTION LT_REPL_DATA_ImportXMLFile_INSERT(xmlData text, UserID text, ImportControlID text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_REPL_DATA_ImportFile (ImportControlID, XMLData, CreatedBy) VALUES ($3, $1, $2)
$$;

CREATE OR REPLACE FUNCTION LT_REPL_DATA_ImportBatch_INSERT(ImportControlID text, FileName text, UserID text, xmlData text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_REPL_DATA_ImportFile (ImportControlID, FileName, XMLData, CreatedBy) VALUES ($1, $2, $4, $3)
$$;

-- POS stations: the flags each module offers (with default values) and each machine's values.
CREATE TABLE IF NOT EXISTS LT_SYS_StationConfigurationDefault
(
    ModuleID text NOT NULL,
    Flag text NOT NULL,
    FlagGroup text,
    Description text,
    Value text,
    PRIMARY KEY (ModuleID, Flag)
);

CREATE TABLE IF NOT EXISTS LT_SYS_StationConfiguration
(
    MachineName text NOT NULL,
    ModuleID text NOT NULL,
    Flag text NOT NULL,
    FlagGroup text,
    Description text,
    Value text,
    DateModified timestamp NOT NULL DEFAULT localtimestamp,
    PRIMARY KEY (MachineName, ModuleID, Flag)
);

-- Adds the module's missing flags to the machine with their defaults; every module's when ModuleCode is NULL.
CREATE OR REPLACE FUNCTION LT_SYS_StationConfiguration_Build(MachineName text, ModuleCode text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_SYS_StationConfiguration (MachineName, ModuleID, Flag, FlagGroup, Description, Value)
    SELECT $1, d.ModuleID, d.Flag, d.FlagGroup, d.Description, d.Value FROM LT_SYS_StationConfigurationDefault d
    WHERE $2 IS NULL OR d.ModuleID = $2
    ON CONFLICT DO NOTHING
$$;

CREATE OR REPLACE FUNCTION LT_SYS_StationConfiguration_Build2(MachineName text)
RETURNS void LANGUAGE sql AS $$
    SELECT LT_SYS_StationConfiguration_Build($1, NULL)
$$;

-- Sets a machine's flag; a flag the module does not offer is an error unless BypassValidation is 1.
CREATE OR REPLACE FUNCTION LT_SYS_StationConfiguration_UPDATE(MachineName text, Flag text, ModuleID text, Value text,
    BypassValidation integer DEFAULT 0)
RETURNS void LANGUAGE plpgsql AS $$
DECLARE
    d LT_SYS_StationConfigurationDefault;
BEGIN
    SELECT * INTO d FROM LT_SYS_StationConfigurationDefault s WHERE s.ModuleID = $3 AND s.Flag = $2;
    IF NOT FOUND AND coalesce($5, 0) <> 1 THEN
        RAISE EXCEPTION 'Unknown station flag % for module %', $2, $3;
    END IF;
    INSERT INTO LT_SYS_StationConfiguration (MachineName, ModuleID, Flag, FlagGroup, Description, Value)
    VALUES ($1, $3, $2, d.FlagGroup, d.Description, $4)
    ON CONFLICT ON CONSTRAINT lt_sys_stationconfiguration_pkey DO UPDATE SET Value = EXCLUDED.Value, DateModified = localtimestamp;
END $$;

-- A machine's flags of a module, of one group when FlagGroup is given.
CREATE OR REPLACE FUNCTION LT_SYS_StationConfiguration_SELECT(MachineName text, ModuleID text, FlagGroup text DEFAULT NULL)
RETURNS TABLE (Flag text, Value text, FlagGroup text, Description text) LANGUAGE sql STABLE AS $$
    SELECT c.Flag, c.Value, c.FlagGroup, c.Description FROM LT_SYS_StationConfiguration c
    WHERE c.MachineName = $1 AND c.ModuleID = $2 AND (coalesce($3, '') = '' OR c.FlagGroup = $3)
    ORDER BY c.Flag
$$;

-- A company's configuration rules of one module (the configuration tables are in 10_core.sql).
CREATE OR REPLACE FUNCTION LT_SAA_Configuration_SELECT(CompanyID text, ModuleID text)
RETURNS TABLE (Flag text, Description text, Value text, ControlType text, ApplicationName text) LANGUAGE sql STABLE AS $$
    SELECT c.RuleCode, c.Description, c.Value, c.ControlType, c.ApplicationName FROM LT_SYS_Configuration_vw c
    WHERE c.CompanyID = $1 AND c.ModuleID = $2
    ORDER BY c.RuleCode, c.ApplicationName
$$;
