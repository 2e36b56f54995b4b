-- Security: the ASP.NET membership tables, users and their companies, role menu access, menus per
-- user, security tokens, organisation messages, lookups and user workflow; the objects SecurityDAL
-- (less the licence reads and station configuration), MenuDAL, OrganisationDAL, CommonDAL,
-- WorkflowDAL and LTBaseWebBLL call. Bit columns are integer 0/1. User, role and application IDs
-- are uuid; IDs that come in as text are compared as lower-case text, so a malformed ID matches
-- nothing. Functions reading tables of later files (e-mail) are plpgsql (late-bound).
SET search_path = dbo, public;
SET client_min_messages = warning;

CREATE TABLE IF NOT EXISTS aspnet_Applications
(
    ApplicationId uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ApplicationName varchar(256) NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS aspnet_Users
(
    UserId uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ApplicationId uuid NOT NULL REFERENCES aspnet_Applications ON DELETE CASCADE,
    UserName varchar(256) NOT NULL,
    LastActivityDate timestamp NOT NULL DEFAULT now(),
    UNIQUE (ApplicationId, UserName)
);

CREATE TABLE IF NOT EXISTS aspnet_Membership
(
    UserId uuid PRIMARY KEY REFERENCES aspnet_Users ON DELETE CASCADE,
    Password varchar(128) NOT NULL DEFAULT '',
    PasswordFormat integer NOT NULL DEFAULT 0,
    PasswordSalt varchar(128) NOT NULL DEFAULT '',
    Email varchar(256),
    PasswordQuestion varchar(256),
    PasswordAnswer varchar(128),
    IsApproved integer NOT NULL DEFAULT 1,
    IsLockedOut integer NOT NULL DEFAULT 0,
    LastLockoutDate timestamp,
    FailedPasswordAttemptCount integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS aspnet_Roles
(
    RoleId uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    ApplicationId uuid NOT NULL REFERENCES aspnet_Applications ON DELETE CASCADE,
    RoleName varchar(256) NOT NULL,
    UNIQUE (ApplicationId, RoleName)
);

CREATE TABLE IF NOT EXISTS aspnet_UsersInRoles
(
    UserId uuid NOT NULL REFERENCES aspnet_Users ON DELETE CASCADE,
    RoleId uuid NOT NULL REFERENCES aspnet_Roles ON DELETE CASCADE,
    PRIMARY KEY (UserId, RoleId)
);

-- The application's own user details, beside the membership row of the same ID.
CREATE TABLE IF NOT EXISTS LT_SYS_User
(
    ID uuid PRIMARY KEY REFERENCES aspnet_Users ON DELETE CASCADE,
    Name varchar(200),
    OrganisationID varchar(50),
    Phone varchar(50),
    Mobile varchar(50),
    Reference varchar(100),
    DefaultCompanyID varchar(20),
    PrimaryCompanyID varchar(20),
    Notes text,
    ForcePasswordChange integer NOT NULL DEFAULT 0,
    EnableEmailTFA integer NOT NULL DEFAULT 0,
    EnableAppTFA integer NOT NULL DEFAULT 0,
    LoginFromIdentity varchar(256),
    ModifiedBy varchar(36),
    DateModified timestamp
);

-- The companies a user may work in.
CREATE TABLE IF NOT EXISTS LT_SYS_UserCompany
(
    UserID uuid NOT NULL REFERENCES aspnet_Users ON DELETE CASCADE,
    CompanyID varchar(20) NOT NULL,
    PRIMARY KEY (UserID, CompanyID)
);

CREATE TABLE IF NOT EXISTS LT_SYS_Organisation
(
    ID varchar(50) PRIMARY KEY,
    Name varchar(200),
    Message varchar(1000)
);

CREATE TABLE IF NOT EXISTS LT_SYS_RoleMenuAccess
(
    APPLICATION_NAME varchar(256) NOT NULL,
    ROLE_NAME varchar(256) NOT NULL,
    MENU_CODE varchar(50) NOT NULL,
    Active integer NOT NULL DEFAULT 0,
    AllowAdd integer NOT NULL DEFAULT 0,
    AllowEdit integer NOT NULL DEFAULT 0,
    AllowDelete integer NOT NULL DEFAULT 0,
    PRIMARY KEY (APPLICATION_NAME, ROLE_NAME, MENU_CODE)
);

CREATE TABLE IF NOT EXISTS LT_SYS_SecurityToken
(
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    UserName varchar(256),
    Notes varchar(1000),
    DateCreated timestamp NOT NULL DEFAULT now(),
    ExpiryDate timestamp NOT NULL DEFAULT now() + interval '1 day'
);

-- Drop-down and lookup lists: a row with no CompanyID (or ApplicationName) serves every company
-- (or application).
CREATE TABLE IF NOT EXISTS LT_SYS_Lookup
(
    LookupType varchar(50) NOT NULL,
    ID varchar(50) NOT NULL,
    Description varchar(200),
    CompanyID varchar(20),
    ApplicationName varchar(256),
    Active integer NOT NULL DEFAULT 1,
    DisplayOrder integer NOT NULL DEFAULT 0
);

-- The workflow linked to a record (ID), and who linked it.
CREATE TABLE IF NOT EXISTS LT_SYS_UserWorkflow
(
    ID varchar(36) PRIMARY KEY,
    WorkflowID varchar(36),
    ModifiedBy varchar(36),
    DateModified timestamp NOT NULL DEFAULT now()
);

DROP VIEW IF EXISTS LT_SYS_User_vw CASCADE;
CREATE VIEW LT_SYS_User_vw AS
SELECT u.ID, au.UserName, a.ApplicationName, u.Name, u.OrganisationID, m.Email, u.Phone, u.Mobile,
       u.Reference, u.DefaultCompanyID, u.PrimaryCompanyID, u.Notes, m.IsApproved::boolean, m.IsLockedOut::boolean,
       u.ForcePasswordChange, u.EnableEmailTFA::boolean, u.EnableAppTFA::boolean, u.LoginFromIdentity,
       au.LastActivityDate, m.PasswordFormat,
       (SELECT l.CompanyName FROM LT_SYS_ApplicationLicence l WHERE l.LicenceGroup = 'SYS') AS LicenceCompanyName
FROM LT_SYS_User u
JOIN aspnet_Users au ON au.UserId = u.ID
JOIN aspnet_Applications a ON a.ApplicationId = au.ApplicationId
LEFT JOIN aspnet_Membership m ON m.UserId = u.ID;

-- SecurityDAL.RemoveForcePasswordChange updates the view (SET ForcePasswordChange = 0, so it stays integer).
CREATE RULE LT_SYS_User_vw_UPDATE AS ON UPDATE TO LT_SYS_User_vw DO INSTEAD
    UPDATE LT_SYS_User SET ForcePasswordChange = NEW.ForcePasswordChange WHERE ID = OLD.ID;

-- Each menu the user's roles reach, with the rights of all those roles together.
CREATE OR REPLACE FUNCTION LT_SYS_RoleMenuAccessList_fx5(UserID text)
RETURNS TABLE (MenuCode text, MenuDescription text, Active boolean, AllowAdd boolean, AllowEdit boolean, AllowDelete boolean)
LANGUAGE sql STABLE AS $$
    SELECT m.MenuCode, max(m.MenuName), max(ac.Active)::boolean, max(ac.AllowAdd)::boolean, max(ac.AllowEdit)::boolean, max(ac.AllowDelete)::boolean
    FROM aspnet_UsersInRoles ur
    JOIN aspnet_Roles r ON r.RoleId = ur.RoleId
    JOIN aspnet_Applications a ON a.ApplicationId = r.ApplicationId
    JOIN LT_SYS_RoleMenuAccess ac ON ac.APPLICATION_NAME = a.ApplicationName AND ac.ROLE_NAME = r.RoleName
    JOIN LT_SYS_Menu m ON m.ApplicationName = ac.APPLICATION_NAME AND m.MenuCode = ac.MENU_CODE
    WHERE ur.UserId::text = lower($1)
    GROUP BY m.MenuCode
$$;

CREATE OR REPLACE FUNCTION LT_SYS_RoleMenuAccessList_fx2(UserID text, MenuCode text)
RETURNS TABLE (MenuDescription text, Active boolean, AllowAdd boolean, AllowEdit boolean, AllowDelete boolean)
LANGUAGE sql STABLE AS $$
    SELECT f.MenuDescription, f.Active, f.AllowAdd, f.AllowEdit, f.AllowDelete
    FROM LT_SYS_RoleMenuAccessList_fx5($1) f WHERE f.MenuCode = $2
$$;

CREATE OR REPLACE FUNCTION LT_SYS_RoleMenuAccess_SELECT(ApplicationName text, UserName text, MenuCode text)
RETURNS TABLE (MenuDescription text, Active boolean, AllowAdd boolean, AllowEdit boolean, AllowDelete boolean)
LANGUAGE sql STABLE AS $$
    SELECT f.* FROM aspnet_Users u
    JOIN aspnet_Applications a ON a.ApplicationId = u.ApplicationId
    CROSS JOIN LATERAL LT_SYS_RoleMenuAccessList_fx2(u.UserId::text, $3) f
    WHERE a.ApplicationName = $1 AND lower(u.UserName) = lower($2)
$$;

-- Adds the missing role and menu pairs of the application, with no rights.
CREATE OR REPLACE FUNCTION LT_SYS_RoleMenuAccess_CREATE(ApplicationName text) RETURNS TABLE (RESULT integer)
LANGUAGE sql AS $$
    INSERT INTO LT_SYS_RoleMenuAccess (APPLICATION_NAME, ROLE_NAME, MENU_CODE)
    SELECT a.ApplicationName, r.RoleName, m.MenuCode
    FROM aspnet_Roles r
    JOIN aspnet_Applications a ON a.ApplicationId = r.ApplicationId
    JOIN LT_SYS_Menu m ON m.ApplicationName = a.ApplicationName
    WHERE a.ApplicationName = $1
    ON CONFLICT DO NOTHING;
    SELECT 1;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Menu_ListByUserID(userID text, ApplicationName text) RETURNS SETOF LT_SYS_Menu
LANGUAGE sql STABLE AS $$
    SELECT m.* FROM LT_SYS_Menu m
    JOIN LT_SYS_RoleMenuAccessList_fx5($1) f ON f.MenuCode = m.MenuCode AND f.Active = 1
    WHERE m.ApplicationName = $2
    ORDER BY m.DisplayOrder, m.MenuCode
$$;

-- Users holding an active right on a menu of the group; every user for an empty group.
CREATE OR REPLACE FUNCTION LT_SYS_User_List(MenuGroup text DEFAULT NULL) RETURNS TABLE (ID text, Description text)
LANGUAGE sql STABLE AS $$
    SELECT v.ID::text, coalesce(nullif(v.Name, ''), v.UserName) FROM LT_SYS_User_vw v
    WHERE coalesce($1, '') = ''
       OR EXISTS (SELECT FROM LT_SYS_RoleMenuAccessList_fx5(v.ID::text) f
                  JOIN LT_SYS_Menu m ON m.MenuCode = f.MenuCode AND m.ApplicationName = v.ApplicationName
                  WHERE f.Active = 1 AND m.MenuGroup = $1)
    ORDER BY 2
$$;

CREATE OR REPLACE FUNCTION LT_SYS_User_CREATE(UserID text, CompanyID text, NAME text, EMAIL text DEFAULT NULL,
    PHONE text DEFAULT NULL, MOBILE text DEFAULT NULL, EnableEmailTFA integer DEFAULT 0, LoginFromIdentity text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_SYS_User (ID, Name, Phone, Mobile, DefaultCompanyID, PrimaryCompanyID, EnableEmailTFA, LoginFromIdentity)
    VALUES ($1::uuid, $3, $5, $6, $2, $2, coalesce($7, 0), $8);
    UPDATE aspnet_Membership SET Email = $4 WHERE UserId = $1::uuid AND $4 IS NOT NULL;
    INSERT INTO LT_SYS_UserCompany (UserID, CompanyID) SELECT $1::uuid, $2 WHERE $2 IS NOT NULL ON CONFLICT DO NOTHING;
$$;

CREATE OR REPLACE FUNCTION LT_SYS_User_SelectByID(ID text) RETURNS SETOF LT_SYS_User_vw LANGUAGE sql STABLE AS $$
    SELECT * FROM LT_SYS_User_vw v WHERE v.ID::text = lower($1)
$$;

CREATE OR REPLACE FUNCTION LT_SYS_User_SelectByUserName(UserName text, ApplicationName text) RETURNS SETOF LT_SYS_User_vw
LANGUAGE sql STABLE AS $$
    SELECT * FROM LT_SYS_User_vw v WHERE lower(v.UserName) = lower($1) AND v.ApplicationName = $2
$$;

-- ID is the user changed, UserID the user making the change. ResetPassword makes the user choose a
-- new password at the next login.
CREATE OR REPLACE FUNCTION LT_SYS_USER_UPDATE(INOUT ID text, UserID text DEFAULT NULL, USERNAME text DEFAULT NULL,
    NAME text DEFAULT NULL, EMAIL text DEFAULT NULL, PHONE text DEFAULT NULL, MOBILE text DEFAULT NULL,
    REFERENCE text DEFAULT NULL, PrimaryCompanyID text DEFAULT NULL, NOTES text DEFAULT NULL,
    IsApproved integer DEFAULT 1, IsLockedOut integer DEFAULT 0, ForcePasswordChange integer DEFAULT 0,
    ResetPassword integer DEFAULT 0, EnableEmailTFA integer DEFAULT 0, EnableAppTFA integer DEFAULT 0)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE LT_SYS_User u SET Name = NAME, Phone = PHONE, Mobile = MOBILE, Reference = REFERENCE,
        PrimaryCompanyID = PrimaryCompanyID, Notes = NOTES, ForcePasswordChange = greatest(ForcePasswordChange, ResetPassword),
        EnableEmailTFA = EnableEmailTFA, EnableAppTFA = EnableAppTFA, ModifiedBy = UserID, DateModified = now()
    WHERE u.ID::text = lower(ID);
    UPDATE aspnet_Membership m SET Email = EMAIL, IsApproved = IsApproved, IsLockedOut = IsLockedOut
    WHERE m.UserId::text = lower(ID);
    UPDATE aspnet_Users a SET UserName = coalesce(USERNAME, a.UserName) WHERE a.UserId::text = lower(ID);
END $$;

CREATE OR REPLACE FUNCTION LT_SYS_UnlockUser(UserID text) RETURNS void LANGUAGE sql AS $$
    UPDATE aspnet_Membership SET IsLockedOut = 0, FailedPasswordAttemptCount = 0 WHERE UserId::text = lower($1)
$$;

-- ID is the user taken out of the role, UserID the user doing it.
CREATE OR REPLACE FUNCTION LT_SYS_UsersInRole_Delete(ID text, UserID text DEFAULT NULL, RoleID text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM aspnet_UsersInRoles WHERE UserId::text = lower($1) AND RoleId::text = lower($3)
$$;

-- Queues an e-mail to the user telling that the account is locked out (the account itself is left
-- as it is); nothing is queued for a user with no e-mail address.
CREATE OR REPLACE FUNCTION LT_SYS_Alert_UserAccountLockedOut(UserID text, CompanyID text DEFAULT NULL)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO LT_SYS_MSG_Notifications (ApplicationName, CompanyID, ToAddress, EmailSubject, Body, Reference, EmailType)
    SELECT v.ApplicationName, $2, v.Email, 'User account locked out',
           'The account <b>' || v.UserName || '</b> has been locked out. Please contact your systems administrator.<br/><br/>'
           || (SELECT EmailBody FROM LT_SYS_ALERT_EmailIdentifier($2)), v.ID::text, 'UserAccountLockedOut'
    FROM LT_SYS_User_SelectByID($1) v WHERE coalesce(v.Email, '') <> '';
END $$;

CREATE OR REPLACE FUNCTION LT_SYS_Company_SELECT(UserName text, ApplicationName text)
RETURNS TABLE (CompanyID text, CompanyName text) LANGUAGE sql STABLE AS $$
    SELECT c.CompanyID, c.CompanyName FROM LT_SYS_User_vw v
    JOIN LT_SYS_UserCompany uc ON uc.UserID = v.ID
    JOIN LT_SYS_Company c ON c.CompanyID = uc.CompanyID AND c.Deleted = 0
    WHERE lower(v.UserName) = lower($1) AND v.ApplicationName = $2
    ORDER BY c.CompanyName
$$;

-- Makes the company the user's current (default) one.
CREATE OR REPLACE FUNCTION LT_SYS_UserCompany_Update2(CompanyID text, UserName text, ApplicationName text)
RETURNS void LANGUAGE sql AS $$
    UPDATE LT_SYS_User u SET DefaultCompanyID = $1, DateModified = now()
    FROM LT_SYS_User_vw v WHERE v.ID = u.ID AND lower(v.UserName) = lower($2) AND v.ApplicationName = $3
$$;

CREATE OR REPLACE FUNCTION LT_SYS_UserHasAccessToCompany_fx(ApplicationName text, UserName text, CompanyID text)
RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT count(*)::integer FROM LT_SYS_User_vw v JOIN LT_SYS_UserCompany uc ON uc.UserID = v.ID
    WHERE v.ApplicationName = $1 AND lower(v.UserName) = lower($2) AND uc.CompanyID = $3
$$;

-- One column of the user's LT_SYS_User_vw row, named by detailName (any case).
CREATE OR REPLACE FUNCTION LT_SYS_User_GetDetails_fx(ApplicationName text, UserName text, detailName text)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT to_jsonb(v) ->> lower($3) FROM LT_SYS_User_vw v WHERE v.ApplicationName = $1 AND lower(v.UserName) = lower($2)
$$;

CREATE OR REPLACE FUNCTION LT_SYS_GetUserContactDetails_fx(ApplicationName text, UserName text)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT concat_ws(', ', nullif(v.Name, ''), nullif(v.Email, ''), nullif(v.Phone, ''), nullif(v.Mobile, ''))
    FROM LT_SYS_User_vw v WHERE v.ApplicationName = $1 AND lower(v.UserName) = lower($2)
$$;

CREATE OR REPLACE FUNCTION LT_SYS_SecurityToken_INSERT(username text, Notes text DEFAULT NULL)
RETURNS TABLE (ID text) LANGUAGE sql AS $$
    INSERT INTO LT_SYS_SecurityToken (UserName, Notes) VALUES ($1, $2) RETURNING ID::text
$$;

CREATE OR REPLACE FUNCTION LT_SYS_SecurityToken_Validate(TokenID text) RETURNS TABLE (result integer)
LANGUAGE sql STABLE AS $$
    SELECT count(*)::integer FROM LT_SYS_SecurityToken WHERE ID::text = lower($1) AND ExpiryDate > now()
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Organisation_GetMessage(ApplicationName text, UserName text)
RETURNS TABLE (Result text) LANGUAGE sql STABLE AS $$
    SELECT (SELECT o.Message FROM LT_SYS_User_vw v JOIN LT_SYS_Organisation o ON o.ID = v.OrganisationID
            WHERE v.ApplicationName = $1 AND lower(v.UserName) = lower($2))::text
$$;

-- Names the company, database and server in alert e-mails.
CREATE OR REPLACE FUNCTION LT_SYS_ALERT_EmailIdentifier(CompanyID text) RETURNS TABLE (EmailBody text)
LANGUAGE sql STABLE AS $$
    SELECT concat('Company: ', (SELECT c.CompanyName FROM LT_SYS_Company c WHERE c.CompanyID = $1),
                  ' (', $1, '), Database: ', current_database(), ', Server: ', coalesce(host(inet_server_addr()), 'local'))
$$;

CREATE OR REPLACE FUNCTION LT_SYS_DropDown_LIST(CompanyID text DEFAULT NULL, UserID text DEFAULT NULL,
    DropdownName text DEFAULT NULL, ShowActiveOnly integer DEFAULT 0)
RETURNS TABLE (ID text, Description text, Active boolean) LANGUAGE sql STABLE AS $$
    SELECT l.ID, l.Description, l.Active::boolean FROM LT_SYS_Lookup l
    WHERE l.LookupType = $3 AND (coalesce(l.CompanyID, '') = '' OR l.CompanyID = $1)
      AND (coalesce($4, 0) = 0 OR l.Active = 1)
    ORDER BY l.DisplayOrder, l.Description
$$;

CREATE OR REPLACE FUNCTION LT_SYS_Lookup_SELECT(CompanyID text DEFAULT NULL, ApplicationName text DEFAULT NULL, LookupType text DEFAULT NULL)
RETURNS TABLE (ID text, Description text) LANGUAGE sql STABLE AS $$
    SELECT l.ID, l.Description FROM LT_SYS_Lookup l
    WHERE l.LookupType = $3 AND l.Active = 1 AND (coalesce(l.CompanyID, '') = '' OR l.CompanyID = $1)
      AND (coalesce(l.ApplicationName, '') = '' OR l.ApplicationName = $2)
    ORDER BY l.DisplayOrder, l.Description
$$;

CREATE OR REPLACE FUNCTION LT_SYS_UserWorkflow_Update(ID text, UserID text DEFAULT NULL, WorkflowID text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_SYS_UserWorkflow (ID, WorkflowID, ModifiedBy) VALUES ($1, $3, $2)
    ON CONFLICT (ID) DO UPDATE SET WorkflowID = EXCLUDED.WorkflowID, ModifiedBy = EXCLUDED.ModifiedBy, DateModified = now()
$$;

CREATE OR REPLACE FUNCTION LT_SYS_UserWorkflow_DELETE(ID text, UserID text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
    DELETE FROM LT_SYS_UserWorkflow WHERE ID = $1
$$;

-- Creates the login, or sets its password when it exists; needs a login that may create roles.
CREATE OR REPLACE FUNCTION LT_SYS_SQLLogin_CREATE(LoginName text, Password text) RETURNS TABLE (result text)
LANGUAGE plpgsql AS $$
BEGIN
    EXECUTE format(CASE WHEN EXISTS (SELECT FROM pg_roles WHERE rolname = LoginName)
                        THEN 'ALTER ROLE %I LOGIN PASSWORD %L' ELSE 'CREATE ROLE %I LOGIN PASSWORD %L' END, LoginName, Password);
    RETURN QUERY SELECT ''::text;
END $$;
