-- What the T-SQL that CYRINO.CORE sends needs besides its own tables and functions.
--
-- Conventions for every file in db/ (the Enterprise Library stand-in in stubs/ relies on them):
-- * Objects live in schema dbo (first on the search_path) under unquoted names, so they fold to lower case;
--   result columns are read case-insensitively, so unquoted column names are fine too.
-- * A stored procedure is a function of the same name, called as SELECT * FROM name(param => value, ...)
--   with the names the C# passes (declare them unquoted; give a DEFAULT to any a caller may leave out).
--   Output parameters are not passed in: declare them as OUT parameters (or RETURNS TABLE columns) of the
--   same name; the first row returned fills them. Rows a procedure returns are its RETURNS TABLE rows.
-- * Every parameter value is sent untyped, like a quoted literal, so PostgreSQL gives it the declared type:
--   DbType.String -> text (or uuid, integer, ... where the column is one), Boolean -> integer (sent as 1/0;
--   T-SQL bit columns of tables are integer 0/1 here so the given "= 1" / "= 0" work), Int32 -> integer,
--   DateTime -> timestamp (without time zone), Guid -> uuid, Binary -> bytea, Xml -> text,
--   Double/Decimal -> numeric. Do not overload a function name: an untyped value cannot choose.
-- * A bit column that a view or function hands out is boolean, so it reaches the code as Boolean as from
--   SQL Server (the T-SQL adapter casts to BIT as boolean too); the given "flag = 1" works on it below.
-- * T-SQL compares text without regard to case; here it is case-sensitive.

CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE SCHEMA IF NOT EXISTS master;
DO $$ BEGIN EXECUTE format('ALTER DATABASE %I SET search_path = dbo, public', current_database()); END $$;
SET search_path = dbo, public;

CREATE FUNCTION dbo.getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';

CREATE FUNCTION dbo.db_name() RETURNS text LANGUAGE sql STABLE AS 'SELECT current_database()::text';

CREATE FUNCTION dbo.suser_name() RETURNS text LANGUAGE sql STABLE AS 'SELECT session_user::text';

-- The server is named by the address the client reached it on (NULL InstanceName: the default instance).
CREATE FUNCTION dbo.serverproperty(property text) RETURNS text LANGUAGE sql STABLE AS $$
    SELECT CASE lower(property)
        WHEN 'servername' THEN coalesce(host(inet_server_addr()), 'localhost')
        WHEN 'machinename' THEN coalesce(host(inet_server_addr()), 'localhost')
        WHEN 'productversion' THEN current_setting('server_version')
    END
$$;

-- @@SERVERNAME (the T-SQL adapter writes @@NAME as "@@name"()).
CREATE FUNCTION dbo."@@servername"() RETURNS text LANGUAGE sql STABLE AS $$ SELECT dbo.serverproperty('ServerName') $$;

-- 1 when the login has the server role, 0 when not, NULL for an unknown login.
CREATE FUNCTION dbo.is_srvrolemember(role text, login text DEFAULT session_user) RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT CASE lower(role)
        WHEN 'sysadmin' THEN r.rolsuper
        WHEN 'dbcreator' THEN r.rolcreatedb
        WHEN 'securityadmin' THEN r.rolcreaterole
        ELSE false
    END::integer
    FROM pg_roles r WHERE r.rolname = login
$$;

-- T-SQL compares a bit with 1 or 0.
CREATE FUNCTION dbo.bit_equals(a boolean, b integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT a = (b <> 0)';
CREATE OPERATOR dbo.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = dbo.bit_equals);

-- LEN leaves out trailing spaces.
CREATE FUNCTION dbo.len(value text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim(value, ' ')) $$;

-- T-SQL string concatenation: 'a' + b. STRICT, so NULL + text is NULL as in T-SQL.
CREATE FUNCTION dbo.tsql_concat(a text, b text) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS 'SELECT a || b';
CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = dbo.tsql_concat);

-- sys.databases: this server's databases and SQL Server's four system ones; service_broker_guid is a
-- stable GUID made from the cluster's identifier and the database name, as text (T-SQL converts a
-- uniqueidentifier passed to a text parameter by itself).
CREATE VIEW sys.databases AS
    SELECT d.name, d.database_id, md5(s.system_identifier::text || d.name)::uuid::text AS service_broker_guid
    FROM (
        SELECT datname::text AS name, oid::integer AS database_id FROM pg_database WHERE NOT datistemplate
        UNION ALL
        SELECT v.name, -v.id FROM (VALUES ('master', 1), ('tempdb', 2), ('model', 3), ('msdb', 4)) AS v(name, id)
        WHERE NOT EXISTS (SELECT 1 FROM pg_database p WHERE p.datname = v.name)
    ) d, pg_control_system() s;

-- master..sysdatabases / master..sysprocesses (the T-SQL adapter writes a..b as a.b).
CREATE VIEW master.sysdatabases AS
    SELECT datname::text AS name, oid::integer AS dbid FROM pg_database;

CREATE VIEW master.sysprocesses AS
    SELECT pid AS spid, datid::integer AS dbid,
        coalesce(client_hostname, host(client_addr), '') AS hostname,
        coalesce(usename::text, '') AS loginame,
        coalesce(application_name, '') AS program_name
    FROM pg_stat_activity
    WHERE datid IS NOT NULL;
