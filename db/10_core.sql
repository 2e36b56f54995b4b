-- Core objects: the log, control row, companies, licence table, upgrade log, string formatting, menus,
-- configuration and module rules, integration rules, scheduled processes, notes, external link actions,
-- and the database side of decryption. Conventions: see the top of 00_compat.sql. Re-runnable.
SET search_path = dbo, public;

-- Trusted since PostgreSQL 13, so the database owner may create it.
CREATE EXTENSION IF NOT EXISTS pgcrypto SCHEMA public;

CREATE TABLE IF NOT EXISTS LT_SYS_Log
(
    ID bigserial PRIMARY KEY,
    LogDate timestamp NOT NULL DEFAULT localtimestamp,
    UserName text, Module text, Message text, Status text, LogData text, MachineName text,
    T1 text, T2 text, T3 text, N1 text, N2 text, N3 text, CFD text,
    Consolidate integer NOT NULL DEFAULT 0,
    SourceReference text
);

CREATE OR REPLACE FUNCTION LT_SYS_Log_Insert(sUser text, sModule text, sMsg text, sStatus text DEFAULT 'Information',
    Log_Data text DEFAULT NULL, sMachine text DEFAULT NULL, T1 text DEFAULT NULL, T2 text DEFAULT NULL, T3 text DEFAULT NULL,
    N1 text DEFAULT NULL, N2 text DEFAULT NULL, N3 text DEFAULT NULL, CFD text DEFAULT NULL, Consolidate integer DEFAULT 0,
    SourceReference text DEFAULT NULL)
RETURNS TABLE (ID bigint) LANGUAGE sql AS $$
    INSERT INTO LT_SYS_Log (UserName, Module, Message, Status, LogData, MachineName, T1, T2, T3, N1, N2, N3, CFD, Consolidate, SourceReference)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, coalesce($14, 0), $15)
    RETURNING ID
$$;

-- Entries logged from DateFrom to DateTo; those with status Audit only when IncludeAuditLogs is 1.
CREATE OR REPLACE FUNCTION LT_SYS_Log_Delete(UserID text, CompanyID text, DateFrom timestamp, DateTo timestamp,
    IncludeAuditLogs integer DEFAULT 0)
RETURNS TABLE (result bigint) LANGUAGE sql AS $$
    WITH d AS (DELETE FROM LT_SYS_Log l WHERE l.LogDate BETWEEN $3 AND $4
               AND (coalesce($5, 0) = 1 OR coalesce(l.Status, '') <> 'Audit') RETURNING 1)
    SELECT count(*) FROM d
$$;

-- One row per application (ID, e.g. LBO); the T-SQL also names it LT_SYS_CONTROL.
CREATE TABLE IF NOT EXISTS LT_SYS_Control
(
    ID text PRIMARY KEY,
    UpgradeStatus text,
    ApplicationKey text
);

CREATE TABLE IF NOT EXISTS LT_SYS_Company
(
    CompanyID text PRIMARY KEY,
    CompanyName text,
    TradingName text,
    Deleted integer NOT NULL DEFAULT 0
);

CREATE OR REPLACE FUNCTION LT_SYS_GetCompanyTradingName_fx(CompanyID text) RETURNS text LANGUAGE sql STABLE AS $$
    SELECT c.TradingName FROM LT_SYS_Company c WHERE c.CompanyID = $1
$$;

-- The licence procedures are in 30_licence.sql.
CREATE TABLE IF NOT EXISTS LT_SYS_ApplicationLicence
(
    LicenceGroup text PRIMARY KEY,
    CompanyName text,
    MaxUsers integer,
    MaxEmployees integer,
    ExpiryDate timestamp,
    LicenceKey text,
    RequestID text,
    Version text,
    PatchNumber text,
    DetailHTML text
);

CREATE TABLE IF NOT EXISTS LT_SYS_UpgradeLog
(
    ID bigserial PRIMARY KEY,
    ScriptName text NOT NULL,
    DateApplied timestamp NOT NULL DEFAULT localtimestamp
);

-- string.Format for {0}, {1} and {2}; a NULL value gives an empty text.
CREATE OR REPLACE FUNCTION LT_SYS_StringFormat_fx2(Format text, Value0 text, Value1 text) RETURNS text
LANGUAGE sql IMMUTABLE AS $$
    SELECT replace(replace($1, '{0}', coalesce($2, '')), '{1}', coalesce($3, ''))
$$;

CREATE OR REPLACE FUNCTION LT_SYS_StringFormat_fx3(Format text, Value0 text, Value1 text, Value2 text) RETURNS text
LANGUAGE sql IMMUTABLE AS $$
    SELECT replace(LT_SYS_StringFormat_fx2($1, $2, $3), '{2}', coalesce($4, ''))
$$;

CREATE TABLE IF NOT EXISTS LT_SYS_Menu
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ApplicationName text NOT NULL,
    MenuCode text NOT NULL,
    MenuGroup text,
    MenuName text,
    ParentIndex integer NOT NULL DEFAULT 0,
    ItemIndex integer NOT NULL DEFAULT 0,
    NavigateURL text,
    ImageURL text,
    DisplayOrder integer NOT NULL DEFAULT 0,
    ToolTip text,
    MenuInstructions text,
    Target text,
    ModuleName text,
    UNIQUE (ApplicationName, MenuCode)
);

CREATE OR REPLACE FUNCTION LT_SYS_GetMenuID_fx(MenuCode text) RETURNS uuid LANGUAGE sql STABLE AS $$
    SELECT m.ID FROM LT_SYS_Menu m WHERE m.MenuCode = $1 ORDER BY m.ApplicationName LIMIT 1
$$;

-- Configuration: a master per application and company, details (modules) under it, rules under those.
CREATE TABLE IF NOT EXISTS LT_SYS_ConfigurationMaster
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ApplicationName text NOT NULL,
    CompanyID text NOT NULL
);

CREATE TABLE IF NOT EXISTS LT_SYS_ConfigurationDetail
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ConfigurationMasterID uuid NOT NULL REFERENCES LT_SYS_ConfigurationMaster (ID) ON DELETE CASCADE,
    ModuleID text
);

CREATE TABLE IF NOT EXISTS LT_SYS_ConfigurationRule
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ConfigurationDetailID uuid NOT NULL REFERENCES LT_SYS_ConfigurationDetail (ID) ON DELETE CASCADE,
    RuleCode text NOT NULL,
    Description text,
    Value text,
    ControlType text
);

CREATE OR REPLACE VIEW LT_SYS_Configuration_vw AS
    SELECT r.ID, c.ApplicationName, c.CompanyID, d.ModuleID, r.RuleCode, r.Description, r.Value, r.ControlType
    FROM LT_SYS_ConfigurationMaster c
    JOIN LT_SYS_ConfigurationDetail d ON c.ID = d.ConfigurationMasterID
    JOIN LT_SYS_ConfigurationRule r ON d.ID = r.ConfigurationDetailID;

-- A rule that is not set up for the company and application is an error.
CREATE OR REPLACE FUNCTION LT_SYS_ConfigurationRuleValue_SELECT(CompanyID text, RuleCode text, ApplicationName text,
    UserID text DEFAULT NULL)
RETURNS TABLE (result text) LANGUAGE plpgsql STABLE AS $$
DECLARE
    v text;
BEGIN
    SELECT c.Value INTO v FROM LT_SYS_Configuration_vw c WHERE c.CompanyID = $1 AND c.RuleCode = $2 AND c.ApplicationName = $3;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Configuration rule % is not set up for company % in application %', $2, $1, $3;
    END IF;
    RETURN QUERY SELECT v;
END $$;

CREATE OR REPLACE FUNCTION LT_SYS_Configuration_LIST2(ApplicationName text, CompanyID text, FlagStartsWith text DEFAULT '')
RETURNS TABLE (ID uuid, COMPANY_ID text, Flag text, Description text, VALUE_STR text, MODULE_ID text, ControlType text)
LANGUAGE sql STABLE AS $$
    SELECT c.ID, c.CompanyID, c.RuleCode, c.Description, c.Value, c.ModuleID, c.ControlType
    FROM LT_SYS_Configuration_vw c
    WHERE c.ApplicationName = $1 AND c.CompanyID = $2 AND starts_with(c.RuleCode, coalesce($3, ''))
    ORDER BY c.RuleCode
$$;

-- FlagLike is a LIKE pattern; an empty one lists every rule.
CREATE OR REPLACE FUNCTION LT_SYS_Configuration_List3(ApplicationName text, CompanyID text, FlagLike text DEFAULT '')
RETURNS TABLE (ID uuid, COMPANY_ID text, Flag text, Description text, VALUE_STR text, MODULE_ID text, ControlType text)
LANGUAGE sql STABLE AS $$
    SELECT c.ID, c.CompanyID, c.RuleCode, c.Description, c.Value, c.ModuleID, c.ControlType
    FROM LT_SYS_Configuration_vw c
    WHERE c.ApplicationName = $1 AND c.CompanyID = $2 AND (coalesce($3, '') = '' OR c.RuleCode LIKE $3)
    ORDER BY c.RuleCode
$$;

-- 1 for a Y/Yes/True/1 value, else 0; NULL when the rule is not set up.
CREATE OR REPLACE FUNCTION LT_SYS_Configuration_GetValueBIT_fx(CompanyID text, RuleCode text, ApplicationName text)
RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN upper(trim(c.Value)) IN ('1', 'Y', 'YES', 'TRUE') THEN 1 ELSE 0 END
    FROM LT_SYS_Configuration_vw c WHERE c.CompanyID = $1 AND c.RuleCode = $2 AND c.ApplicationName = $3
$$;

-- An empty value counts as 0, as T-SQL converts it; other text that is not a number is an error.
CREATE OR REPLACE FUNCTION LT_SYS_Configuration_GetValueINT_fx(CompanyID text, RuleCode text, ApplicationName text)
RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT coalesce(nullif(trim(c.Value), ''), '0')::integer
    FROM LT_SYS_Configuration_vw c WHERE c.CompanyID = $1 AND c.RuleCode = $2 AND c.ApplicationName = $3
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Configuration_GetValueDecimal_fx(CompanyID text, RuleCode text, ApplicationName text)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT coalesce(nullif(trim(c.Value), ''), '0')::numeric
    FROM LT_SYS_Configuration_vw c WHERE c.CompanyID = $1 AND c.RuleCode = $2 AND c.ApplicationName = $3
$$;

-- Settings of a module (ModuleName) kept for one source row (SourceID): a configuration rule or a menu.
CREATE TABLE IF NOT EXISTS LT_SYS_ModuleConfiguration
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ApplicationName text,
    ModuleName text NOT NULL,
    SourceID uuid NOT NULL,
    Flag text NOT NULL,
    Description text,
    Value text,
    ProcessOrder integer
);

CREATE OR REPLACE FUNCTION LT_SYS_GetModuleConfigurationValue_fx(ApplicationName text, ModuleName text, SourceID uuid, Flag text)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT m.Value FROM LT_SYS_ModuleConfiguration m
    WHERE m.ApplicationName = $1 AND m.ModuleName = $2 AND m.SourceID = $3 AND m.Flag = $4
$$;

-- Each configuration rule with the module settings kept for it.
CREATE OR REPLACE VIEW LT_SYS_ModuleConfiguration_vw AS
    SELECT c.CompanyID, c.RuleCode, c.Description AS RuleDescription, c.Value AS RuleValue, m.Flag AS ModuleFlag,
           m.Description AS ModuleFlagDescription, m.Value AS ModuleValue, m.ProcessOrder
    FROM LT_SYS_Configuration_vw c
    LEFT JOIN LT_SYS_ModuleConfiguration m ON m.SourceID = c.ID;

-- The rules matching RuleCodeLike, of every company when CompanyID is empty.
CREATE OR REPLACE FUNCTION LT_SYS_ModuleConfiguration_List(CompanyID text, RuleCodeLike text, UserID text DEFAULT NULL)
RETURNS SETOF LT_SYS_ModuleConfiguration_vw LANGUAGE sql STABLE AS $$
    SELECT * FROM LT_SYS_ModuleConfiguration_vw v
    WHERE v.RuleCode LIKE $2 AND (coalesce($1, '') = '' OR v.CompanyID = $1)
    ORDER BY v.CompanyID, v.RuleCode, v.ProcessOrder, v.ModuleFlag
$$;

CREATE TABLE IF NOT EXISTS LT_SYS_IntegrationRules
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    CompanyID text NOT NULL,
    IntegrationCode text NOT NULL,
    ApplicationName text,
    RuleCode text NOT NULL,
    RuleDescription text,
    Value text,
    ValueType text
);

CREATE OR REPLACE FUNCTION LT_SYS_IntegrationRules_List(CompanyID text, IntegrationCode text)
RETURNS TABLE (ID uuid, RuleCode text, RuleDescription text, Value text, ApplicationName text, ValueType text)
LANGUAGE sql STABLE AS $$
    SELECT i.ID, i.RuleCode, i.RuleDescription, i.Value, i.ApplicationName, i.ValueType
    FROM LT_SYS_IntegrationRules i WHERE i.CompanyID = $1 AND i.IntegrationCode = $2
    ORDER BY i.RuleCode
$$;

-- SQL Server Agent's counterpart: a session whose application name starts with SQLAgent.
CREATE OR REPLACE FUNCTION LT_SYS_GetSQLAgentStatus_fx() RETURNS text LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN EXISTS (SELECT 1 FROM pg_stat_activity WHERE application_name LIKE 'SQLAgent%')
                THEN 'Running' ELSE 'Stopped' END
$$;

-- Scheduled processes per company; LT_SYS_IsFrequencyActive_fx (reports file) says whether FrequencyID is due.
CREATE TABLE IF NOT EXISTS LT_SYS_Processes
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ProcessCode text NOT NULL,
    CompanyID text NOT NULL,
    FrequencyID text,
    NextRunDate timestamp,
    Deleted integer NOT NULL DEFAULT 0
);

-- A link sent out (e.g. by e-mail) whose action is carried out once, when it is followed.
CREATE TABLE IF NOT EXISTS LT_SYS_ExternalLinkAction
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    Description text,
    Command text,
    Notes text,
    DateProcessed timestamp
);

CREATE OR REPLACE FUNCTION LT_SYS_ExternalLinkAction_PROCESS(ID uuid, Command text DEFAULT NULL, Notes text DEFAULT '')
RETURNS TABLE (ReturnMessage text) LANGUAGE plpgsql AS $$
DECLARE
    a LT_SYS_ExternalLinkAction;
BEGIN
    SELECT * INTO a FROM LT_SYS_ExternalLinkAction l WHERE l.ID = $1;
    IF NOT FOUND THEN
        RETURN QUERY SELECT 'The link is not valid.';
    ELSIF a.DateProcessed IS NOT NULL THEN
        RETURN QUERY SELECT 'The link was already processed on ' || to_char(a.DateProcessed, 'YYYY-MM-DD HH24:MI') || '.';
    ELSE
        UPDATE LT_SYS_ExternalLinkAction l SET Command = coalesce($2, l.Command), Notes = $3, DateProcessed = localtimestamp
        WHERE l.ID = $1;
        RETURN QUERY SELECT concat_ws(' ', a.Description, coalesce($2, a.Command), 'processed.');
    END IF;
END $$;

-- One note per application, company, module and source key; a note without a source key is always added.
CREATE TABLE IF NOT EXISTS LT_SYS_Notes
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ApplicationName text,
    CompanyID text,
    SourcePrimaryKey text,
    ModuleName text,
    Notes text,
    IsReadOnly integer NOT NULL DEFAULT 0,
    ModifiedBy text,
    DateModified timestamp NOT NULL DEFAULT localtimestamp
);

CREATE OR REPLACE FUNCTION LT_SYS_Notes_UPDATE(ApplicationName text, CompanyID text, SourcePrimaryKey text, ModuleName text,
    UserID text, Notes text, IsReadOnly integer DEFAULT 0)
RETURNS TABLE (ID uuid) LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY UPDATE LT_SYS_Notes n SET Notes = $6, IsReadOnly = coalesce($7, 0), ModifiedBy = $5, DateModified = localtimestamp
        WHERE n.ApplicationName IS NOT DISTINCT FROM $1 AND n.CompanyID IS NOT DISTINCT FROM $2
          AND n.SourcePrimaryKey = $3 AND n.ModuleName IS NOT DISTINCT FROM $4
        RETURNING n.ID;
    IF NOT FOUND THEN
        RETURN QUERY INSERT INTO LT_SYS_Notes (ApplicationName, CompanyID, SourcePrimaryKey, ModuleName, Notes, IsReadOnly, ModifiedBy)
            VALUES ($1, $2, $3, $4, $6, coalesce($7, 0), $5) RETURNING LT_SYS_Notes.ID;
    END IF;
END $$;

-- Decrypts what pgp_sym_encrypt(text, key) gave, written as varbinary text (0x + hex), as T-SQL's
-- DECRYPTBYPASSPHRASE does; NULL when the key or the data is wrong.
CREATE OR REPLACE FUNCTION LT_SYS_Decrypt_fx(Passphrase text, EncryptedText text) RETURNS text LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN pgp_sym_decrypt(decode(regexp_replace($2, '^0x', '', 'i'), 'hex'), $1);
EXCEPTION WHEN others THEN
    RETURN NULL;
END $$;

-- With the key the database holds: the application's encryption key text.
CREATE OR REPLACE FUNCTION LT_SYS_Decrypt_fx2(EncryptedText text) RETURNS text LANGUAGE sql STABLE AS $$
    SELECT LT_SYS_Decrypt_fx('<ENCRYPTION_KEY>', $1)
$$;

-- Whether the text converts to varbinary as T-SQL's CONVERT(varbinary(max), text, 1) does: 0x and hex pairs.
CREATE OR REPLACE FUNCTION LT_SYS_IsVarBinary(string text) RETURNS TABLE (IsValid integer) LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN $1 ~* '^0x([0-9a-f]{2})*$' THEN 1 ELSE 0 END
$$;
