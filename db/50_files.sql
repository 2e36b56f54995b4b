-- Files, attachments, FTP upload quota and the database backup log (J16, J17).
SET search_path = dbo, public;

-- One row per backup file. FTPUpload: waiting for the central upload; FTPCustom: waiting for the
-- per-company upload. Status 'Waiting for FTP Delete' asks for the remote copy to be removed.
CREATE TABLE IF NOT EXISTS LT_SYS_DatabaseBackupLog (
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    CompanyID text,
    BackupDate timestamp DEFAULT localtimestamp,
    ServerName text,
    DatabaseName text,
    Description text,
    Filename text,
    FullFilename text,
    RetentionDays integer DEFAULT 0,
    UserCreated text,
    Status text,
    FTPUpload integer DEFAULT 0,
    FTPCustom integer DEFAULT 0,
    FTPUploadDate timestamp,
    FTPCustomDate timestamp,
    ProcessSource text,
    SourceReference text
);

-- Uploaded files counted against the per-customer limit.
CREATE TABLE IF NOT EXISTS LT_SYS_FTPUpload (
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    DateCreated timestamp DEFAULT localtimestamp,
    UserID text,
    FileName text,
    FileSizeMB integer DEFAULT 0,
    Status text
);

-- Lines of an imported file; ID names the import, LineNumber keeps the order.
CREATE TABLE IF NOT EXISTS LT_SYS_IntegrationFileData (
    ID text,
    UserID text,
    Filename text,
    LineNumber integer,
    TextData text,
    DateCreated timestamp DEFAULT localtimestamp
);

-- Attachment header, linked to a source record by application, module and source key.
CREATE TABLE IF NOT EXISTS LT_SYS_Attachments (
    ID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    SourcePrimaryKey text,
    Reference text,
    Description text,
    ApplicationName text,
    ModuleName text,
    DateCreated timestamp DEFAULT localtimestamp
);

-- The file of an attachment header. FileSize is integer: GetFileAttachment casts it to int.
CREATE TABLE IF NOT EXISTS LT_SYS_AttachmentDetails (
    AttachmentID uuid PRIMARY KEY REFERENCES LT_SYS_Attachments (ID) ON DELETE CASCADE,
    FileName text,
    FileData bytea,
    FileSize integer,
    ContentType text,
    UserID text,
    DateModified timestamp DEFAULT localtimestamp
);

-- Backups waiting for a central or custom upload, or for a delete, of this process source (rows
-- without a source serve every one). Command follows from the status.
DROP FUNCTION IF EXISTS LT_SYS_DatabaseBackup_SelectForFTP;
CREATE FUNCTION LT_SYS_DatabaseBackup_SelectForFTP(processsource text DEFAULT NULL)
RETURNS TABLE (ID uuid, CompanyID text, BackupDate timestamp, ServerName text, DatabaseName text,
    Description text, Filename text, FullFilename text, RetentionDays integer, UserCreated text,
    Status text, FTPUpload integer, FTPCustom integer, FTPUploadDate timestamp,
    LicenceCompanyName text, Command text, SourceReference text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_column
BEGIN
    RETURN QUERY
    SELECT b.ID, b.CompanyID, b.BackupDate, b.ServerName, b.DatabaseName, b.Description, b.Filename,
        b.FullFilename, b.RetentionDays, b.UserCreated, b.Status, b.FTPUpload, b.FTPCustom, b.FTPUploadDate,
        (SELECT l.CompanyName::text FROM LT_SYS_ApplicationLicence l WHERE l.LicenceGroup = 'SYS' LIMIT 1),
        CASE WHEN b.Status = 'Waiting for FTP Delete' THEN 'Delete' ELSE 'Upload' END,
        b.SourceReference
    FROM LT_SYS_DatabaseBackupLog b
    WHERE (b.FTPUpload = 1 OR b.FTPCustom = 1 OR b.Status = 'Waiting for FTP Delete')
        AND (coalesce($1, '') = '' OR b.ProcessSource IS NULL OR b.ProcessSource = $1)
    ORDER BY b.BackupDate;
END $$;

-- MB already uploaded: the usage checked against the per-customer limit.
CREATE OR REPLACE FUNCTION LT_SYS_FTPUploadGetFileSizeMB_fx() RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(FileSizeMB), 0)::integer FROM LT_SYS_FTPUpload
$$;

-- Every upload recorded; userid is the caller.
DROP FUNCTION IF EXISTS LT_SYS_FTPUpload_SELECT;
CREATE FUNCTION LT_SYS_FTPUpload_SELECT(userid text DEFAULT NULL)
RETURNS TABLE (ID uuid, DateCreated timestamp, UserName text, FileName text, FileSizeMB integer, Status text)
LANGUAGE sql STABLE AS $$
    SELECT u.ID, u.DateCreated, u.UserID, u.FileName, u.FileSizeMB, u.Status
    FROM LT_SYS_FTPUpload u ORDER BY u.DateCreated
$$;

-- Records an upload: the row with this ID, or else with this file name (the remote file is
-- replaced), is updated; otherwise a row is added.
DROP FUNCTION IF EXISTS LT_SYS_FTPUpload_Update;
CREATE FUNCTION LT_SYS_FTPUpload_Update(id uuid DEFAULT NULL, userid text DEFAULT NULL, filename text DEFAULT NULL, filesizemb integer DEFAULT 0)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    UPDATE LT_SYS_FTPUpload u SET FileName = $3, FileSizeMB = $4, UserID = $2, DateCreated = localtimestamp, Status = 'Uploaded'
    WHERE u.ID = $1 OR ($1 IS NULL AND u.FileName = $3);
    IF NOT FOUND THEN
        INSERT INTO LT_SYS_FTPUpload (ID, UserID, FileName, FileSizeMB, Status)
        VALUES (coalesce($1, gen_random_uuid()), $2, $3, $4, 'Uploaded');
    END IF;
END $$;

DROP FUNCTION IF EXISTS LT_SYS_FTPUpload_Delete2;
CREATE FUNCTION LT_SYS_FTPUpload_Delete2(userid text DEFAULT NULL, filename text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM LT_SYS_FTPUpload u WHERE u.FileName = $2
$$;

DROP FUNCTION IF EXISTS LT_SYS_IntegrationFileData_Import;
CREATE FUNCTION LT_SYS_IntegrationFileData_Import(id text, userid text DEFAULT NULL, filename text DEFAULT NULL, linenumber integer DEFAULT 0, textdata text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_SYS_IntegrationFileData (ID, UserID, Filename, LineNumber, TextData) VALUES ($1, $2, $3, $4, $5)
$$;

-- No ID comes in (the C# passes it as output only), so a new header is always inserted.
DROP FUNCTION IF EXISTS LT_SYS_Attachments_InsertUpdate;
CREATE FUNCTION LT_SYS_Attachments_InsertUpdate(sourceprimarykey text DEFAULT NULL, reference text DEFAULT NULL,
    description text DEFAULT NULL, applicationname text DEFAULT NULL, modulename text DEFAULT NULL)
RETURNS TABLE (ID uuid) LANGUAGE sql AS $$
    INSERT INTO LT_SYS_Attachments (SourcePrimaryKey, Reference, Description, ApplicationName, ModuleName)
    VALUES ($1, $2, $3, $4, $5) RETURNING LT_SYS_Attachments.ID
$$;

-- Stores (or replaces) the file of an attachment header.
DROP FUNCTION IF EXISTS LT_SYS_AttachmentDetails_UPDATE;
CREATE FUNCTION LT_SYS_AttachmentDetails_UPDATE(attachmentid uuid, filedata bytea DEFAULT NULL, filesize integer DEFAULT 0,
    filename text DEFAULT NULL, contenttype text DEFAULT NULL, userid text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO LT_SYS_AttachmentDetails (AttachmentID, FileData, FileSize, FileName, ContentType, UserID)
    VALUES ($1, $2, $3, $4, $5, $6)
    ON CONFLICT (AttachmentID) DO UPDATE SET FileData = $2, FileSize = $3, FileName = $4, ContentType = $5,
        UserID = $6, DateModified = localtimestamp
$$;

-- The attachments (with their files) of one source record.
DROP FUNCTION IF EXISTS LT_SYS_AttachmentDetails_Select2;
CREATE FUNCTION LT_SYS_AttachmentDetails_Select2(applicationname text, modulename text, sourceprimarykey text)
RETURNS TABLE (ID uuid, Reference text, Description text, FileName text, FileSize integer, FileData bytea, ContentType text)
LANGUAGE sql STABLE AS $$
    SELECT a.ID, a.Reference, a.Description, d.FileName, d.FileSize, d.FileData, d.ContentType
    FROM LT_SYS_Attachments a JOIN LT_SYS_AttachmentDetails d ON d.AttachmentID = a.ID
    WHERE a.ApplicationName = $1 AND a.ModuleName = $2 AND a.SourcePrimaryKey = $3
    ORDER BY a.DateCreated, a.ID
$$;
