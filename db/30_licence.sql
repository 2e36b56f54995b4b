-- Licence (J9, J10): the HR employees the HRM licence counts, the employee mapping the TNA licence counts,
-- the licence portal's records (LT_LIC_*), the licence company-name check and the application licence update.
-- The LT_SYS_ApplicationLicence and LT_SYS_Company tables are in 10_core.sql; functions reading them are plpgsql
-- (late-bound).
-- No function here makes or checks a licence key. Conventions: see the top of 00_compat.sql. Re-runnable.
SET search_path = dbo, public;

-- EMP_STATUS: A active, L on leave (both count against the HRM licence), T terminated.
CREATE TABLE IF NOT EXISTS HR_EMPLOYEE
(
    EMP_ID text PRIMARY KEY,
    EMP_NAME text,
    EMP_STATUS text NOT NULL DEFAULT 'A'
);

-- Employees mapped for the timesheet import; the TNA licence is in use when there is one.
CREATE TABLE IF NOT EXISTS LT_ESS_TimesheetImport_EmployeeMapping
(
    EMP_ID text PRIMARY KEY,
    ImportEmployeeCode text
);

-- Licences the portal issued, one row each time one is generated.
CREATE TABLE IF NOT EXISTS LT_LIC_Licence
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    COMPANY_NAME text,
    DATABASE_NAME text,
    SERVER_NAME text,
    MODULE_NAME text,
    LICENCE_CODE text,
    NUMBER_OF_USERS integer,
    NumberOfEmployees integer,
    MajorVersion text,
    EXPIRY_DATE timestamp,
    DATE_GENERATED timestamp NOT NULL DEFAULT localtimestamp,
    USER_GENERATED text,
    NOTES text,
    EmailMessage text,
    Email text
);

-- Updates the licence with this ID, or adds one (a new ID when none is given).
CREATE OR REPLACE FUNCTION LT_LIC_Licence_UPDATE(ID text, COMPANY_NAME text, DATABASE_NAME text, MODULE_NAME text,
    SERVER_NAME text, LICENCE_CODE text, NUMBER_OF_USERS integer, NumberOfEmployees integer, MajorVersion text,
    EXPIRY_DATE timestamp, USER_GENERATED text DEFAULT NULL, NOTES text DEFAULT NULL, EmailMessage text DEFAULT NULL,
    Email text DEFAULT NULL)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE LT_LIC_Licence l SET COMPANY_NAME = $2, DATABASE_NAME = $3, MODULE_NAME = $4, SERVER_NAME = $5, LICENCE_CODE = $6,
        NUMBER_OF_USERS = $7, NumberOfEmployees = $8, MajorVersion = $9, EXPIRY_DATE = $10, USER_GENERATED = $11,
        NOTES = $12, EmailMessage = $13, Email = $14, DATE_GENERATED = localtimestamp
    WHERE l.ID::text = lower($1);
    IF NOT FOUND THEN
        INSERT INTO LT_LIC_Licence (ID, COMPANY_NAME, DATABASE_NAME, MODULE_NAME, SERVER_NAME, LICENCE_CODE, NUMBER_OF_USERS,
            NumberOfEmployees, MajorVersion, EXPIRY_DATE, USER_GENERATED, NOTES, EmailMessage, Email)
        VALUES (coalesce(nullif($1, '')::uuid, gen_random_uuid()), $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14);
    END IF;
END $$;

-- The module licences the portal holds for a client's database, per request and major version.
CREATE TABLE IF NOT EXISTS LT_LIC_ModuleLicence
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    RequestID text NOT NULL,
    ClientName text NOT NULL,
    DatabaseName text NOT NULL,
    ServerName text NOT NULL,
    MajorVersion integer NOT NULL,
    LicenceGroup text NOT NULL,
    MaxUsers integer NOT NULL DEFAULT 0,
    MaxEmployees integer NOT NULL DEFAULT 0,
    ExpiryDate timestamp,
    LicenceKey text NOT NULL DEFAULT '',
    DetailHTML text,
    ModifiedBy text,
    DateModified timestamp NOT NULL DEFAULT localtimestamp,
    UNIQUE (RequestID, ClientName, DatabaseName, ServerName, MajorVersion, LicenceGroup)
);

-- Every licence request received.
CREATE TABLE IF NOT EXISTS LT_LIC_ModuleLicenceRequest
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    RequestID text NOT NULL,
    ClientName text,
    DatabaseName text,
    ServerName text,
    MajorVersion integer,
    RequestedBy text,
    DateRequested timestamp NOT NULL DEFAULT localtimestamp
);

-- Records the request; the request keeps the client's RequestID, or gets a new one when it has none.
CREATE OR REPLACE FUNCTION LT_LIC_ModuleLicence_PrepareRequest(RequestID text, ClientName text, DatabaseName text,
    ServerName text, MajorVersion integer, RequestedBy text DEFAULT NULL)
RETURNS TABLE (NewRequestID text) LANGUAGE sql AS $$
    INSERT INTO LT_LIC_ModuleLicenceRequest (RequestID, ClientName, DatabaseName, ServerName, MajorVersion, RequestedBy)
    VALUES (coalesce(nullif(trim($1), ''), gen_random_uuid()::text), $2, $3, $4, $5, $6)
    RETURNING RequestID
$$;

-- Names compare without regard to case or trailing spaces, as on SQL Server.
DROP FUNCTION IF EXISTS LT_LIC_ModuleLicence_SELECT;
CREATE FUNCTION LT_LIC_ModuleLicence_SELECT(RequestID text, ClientName text, DatabaseName text,
    ServerName text, MajorVersion integer, RequestedBy text DEFAULT NULL)
RETURNS SETOF LT_LIC_ModuleLicence LANGUAGE sql STABLE AS $$
    SELECT * FROM LT_LIC_ModuleLicence m
    WHERE m.RequestID = $1 AND lower(rtrim(m.ClientName)) = lower(rtrim($2)) AND lower(rtrim(m.DatabaseName)) = lower(rtrim($3))
      AND lower(rtrim(m.ServerName)) = lower(rtrim($4)) AND m.MajorVersion = $5
    ORDER BY m.LicenceGroup
$$;

-- Carries the client's licences that have not expired, the latest of each group from its earlier
-- requests or versions, over to this request with an empty key (the portal then issues the key).
CREATE OR REPLACE FUNCTION LT_LIC_ModuleLicence_MigratePreviousLicence(RequestID text, ClientName text, DatabaseName text,
    ServerName text, MajorVersion integer, RequestedBy text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_LIC_ModuleLicence (RequestID, ClientName, DatabaseName, ServerName, MajorVersion, LicenceGroup, MaxUsers,
        MaxEmployees, ExpiryDate, DetailHTML, ModifiedBy)
    SELECT DISTINCT ON (m.LicenceGroup) $1, $2, $3, $4, $5, m.LicenceGroup, m.MaxUsers, m.MaxEmployees, m.ExpiryDate,
        m.DetailHTML, $6
    FROM LT_LIC_ModuleLicence m
    WHERE lower(rtrim(m.ClientName)) = lower(rtrim($2)) AND lower(rtrim(m.DatabaseName)) = lower(rtrim($3)) AND lower(rtrim(m.ServerName)) = lower(rtrim($4))
      AND (m.RequestID <> $1 OR m.MajorVersion <> $5) AND m.ExpiryDate >= current_date
    ORDER BY m.LicenceGroup, m.DateModified DESC
    ON CONFLICT DO NOTHING
$$;

-- A demo is issued once: only when the portal never held a licence for the client's database.
CREATE OR REPLACE FUNCTION LT_LIC_CanIssueDemoLicence(RequestID text, ClientName text, DatabaseName text,
    ServerName text, MajorVersion integer, RequestedBy text DEFAULT NULL)
RETURNS TABLE (Result integer) LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN EXISTS (SELECT 1 FROM LT_LIC_ModuleLicence m WHERE lower(rtrim(m.ClientName)) = lower(rtrim($2))
        AND lower(rtrim(m.DatabaseName)) = lower(rtrim($3)) AND lower(rtrim(m.ServerName)) = lower(rtrim($4))) THEN 0 ELSE 1 END
$$;

CREATE OR REPLACE FUNCTION LT_LIC_ModuleLicence_UPDATE(ClientName text, ServerName text, DatabaseName text,
    MajorVersion integer, RequestID text, LicenceGroup text, MaxUsers integer, MaxEmployees integer,
    ExpiryDate timestamp, LicenceKey text, UserID text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_LIC_ModuleLicence (ClientName, ServerName, DatabaseName, MajorVersion, RequestID, LicenceGroup, MaxUsers,
        MaxEmployees, ExpiryDate, LicenceKey, ModifiedBy)
    VALUES ($1, $2, $3, $4, $5, $6, coalesce($7, 0), coalesce($8, 0), $9, coalesce($10, ''), $11)
    ON CONFLICT (RequestID, ClientName, DatabaseName, ServerName, MajorVersion, LicenceGroup) DO UPDATE
    SET MaxUsers = EXCLUDED.MaxUsers, MaxEmployees = EXCLUDED.MaxEmployees, ExpiryDate = EXCLUDED.ExpiryDate,
        LicenceKey = EXCLUDED.LicenceKey, ModifiedBy = EXCLUDED.ModifiedBy, DateModified = localtimestamp
$$;

-- Price quote lines; DiscountPercent is the discount asked for, DiscountAmount what was applied.
CREATE TABLE IF NOT EXISTS LT_LIC_PriceQuoteDetail
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    PriceQuoteID text,
    Description text,
    Quantity numeric NOT NULL DEFAULT 1,
    UnitPrice numeric NOT NULL DEFAULT 0,
    DiscountPercent numeric NOT NULL DEFAULT 0,
    DiscountAmount numeric NOT NULL DEFAULT 0,
    ModifiedBy text,
    DateModified timestamp
);

CREATE OR REPLACE FUNCTION LT_LIC_PriceQuoteDiscount_Apply(UserID text, PriceQuoteDetailID text)
RETURNS TABLE (ReturnMessage text) LANGUAGE plpgsql AS $$
DECLARE
    d LT_LIC_PriceQuoteDetail;
BEGIN
    SELECT * INTO d FROM LT_LIC_PriceQuoteDetail q WHERE q.ID::text = lower($2);
    IF NOT FOUND THEN
        RETURN QUERY SELECT 'Price quote line not found.';
    ELSIF d.DiscountPercent <= 0 OR d.DiscountPercent > 100 THEN
        RETURN QUERY SELECT 'No valid discount to apply.';
    ELSE
        UPDATE LT_LIC_PriceQuoteDetail q SET DiscountAmount = round(d.Quantity * d.UnitPrice * d.DiscountPercent / 100, 2),
            ModifiedBy = $1, DateModified = localtimestamp
        WHERE q.ID = d.ID;
        RETURN QUERY SELECT format('Discount of %s%% applied: %s', trim_scale(d.DiscountPercent),
            round(d.Quantity * d.UnitPrice * d.DiscountPercent / 100, 2));
    END IF;
END $$;

-- Writes the licence a group received from the portal; the group's row is added when missing.
CREATE OR REPLACE FUNCTION LT_SYS_ApplicationLicence_UPDATE(LicenceGroup text, CompanyName text, MaxUsers integer,
    MaxEmployees integer, ExpiryDate timestamp, LicenceKey text, RequestID text, DetailHTML text DEFAULT NULL,
    UserID text DEFAULT NULL)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO LT_SYS_ApplicationLicence AS a (LicenceGroup, CompanyName, MaxUsers, MaxEmployees, ExpiryDate, LicenceKey,
        RequestID, DetailHTML)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8)
    ON CONFLICT ON CONSTRAINT lt_sys_applicationlicence_pkey DO UPDATE
    SET CompanyName = $2, MaxUsers = $3, MaxEmployees = $4, ExpiryDate = $5, LicenceKey = $6, RequestID = $7, DetailHTML = $8;
END $$;

-- The name on a licence is valid when it is the name of a company set up here (and not deleted).
CREATE OR REPLACE FUNCTION LT_SYS_LicenceCompanyName_Validate(CompanyName text)
RETURNS TABLE (IsValid integer) LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT CASE WHEN EXISTS (SELECT 1 FROM LT_SYS_Company c WHERE c.Deleted = 0
        AND lower(trim(c.CompanyName)) = lower(trim($1)) AND trim($1) <> '') THEN 1 ELSE 0 END;
END $$;
