-- The tables the business layer reads and writes, with the settings rows and messages it needs.
-- Dates and flags are stored as text: dates as yyyyMMdd or yyyyMMddHHmmss, flags as "0"/"1".

CREATE TABLE SUSER (
    ClientID text, UserName text PRIMARY KEY, UserID text, Password text, Nick text, LdapID text,
    UserLicenseCode text, AuthType text, UserType text, UserLevel text, ValidFrom text, ValidThrough text,
    Active text, Lock text, LastLogin text, Token text, ExpiredAt text, LangId text,
    CreateBy text, CreateDate text, ChangeBy text, ChangeDate text
);

CREATE TABLE SUSERGENERALDATA (
    UserName text PRIMARY KEY, EmployeeID text, Name text, FormatName text, Email text,
    CreateBy text, CreateDate text, ChangeBy text, ChangeDate text
);

CREATE TABLE SUSERROLE (
    UserName text, RoleId text, RoleName text, ValidFrom text, ValidThrough text, Active text,
    CreateBy text, CreateDate text, ChangeBy text, ChangeDate text
);

CREATE TABLE SUSERPROFILE (
    UserName text, ProfileId text, ProfileName text, ValidFrom text, ValidThrough text, Active text,
    CreateBy text, CreateDate text, ChangeBy text, ChangeDate text
);

CREATE TABLE SUSERPHOTO (
    UserName text, PhotoType text, Photo text, CreateBy text, CreateDate text, ChangeBy text, ChangeDate text
);

CREATE TABLE PHRERECUSER (
    ClientID text, UserName text PRIMARY KEY, Password text, FullName text, Nick text, LdapID text,
    EmployeeID text, KTPNumber text, Email text, BirthDate text, UserLicenseCode text, AuthType text,
    UserType text, ValidFrom text, ValidThrough text, Active text, Lock text, LastLogin text, Token text,
    ExpiredAt text, LangId text
);

CREATE TABLE PCMEPAPPCONFIG (ConfigName text, Value text, Active text);

CREATE TABLE PCMEPGENPARAM (Parameter text, Value1 text, Value2 text);

CREATE TABLE PCMEPLOGLOGIN (
    LogID integer, UserID text, EmployeeID text, LDAPID text, SessionID text, LoginDateTime text,
    LogoutDateTime text, FailedStatus text, LoginStatus text, ErrorMessage text, LockStatus text, Checked text,
    IPTarget text, HostTarget text, PortTarget text, SSLTarget text, IPOriginal text, HostOriginal text, IPProxy text, HostProxy text
);

CREATE TABLE PCMEPLOGACCESSMENU (
    LogID integer, UserID text, EmployeeID text, LDAPID text, SessionID text, MenuID text,
    ApplicationDateTime text, DatabaseDateTime text
);

CREATE TABLE PCMEPLOGPASSWORD (LogID integer, UserID text, Password text, CreateBy text, CreateDate text);

CREATE TABLE PCMEPUSERGENERATEDMAIL (
    EmployeeID text, UserName text, ExternalID text, CompanyID text, UserType text, PasswordPattern text,
    Password text, PasswordHit text, Roles text, Profile text, Lock text, Active text, CreateBy text,
    ChangeDate text, EmailStatus text DEFAULT '', LogStatus text DEFAULT ''
);

CREATE TABLE PCUSTROLE (RoleId text, RoleDescription text, StartDate text, EndDate text);

CREATE TABLE PCUSTPROFILEID (ProfileID text, ProfileDescription text, StartDate text, EndDate text);

CREATE TABLE PHRPA0012 (
    EmployeeID text, StartDate text, EndDate text, CommunicationType text, CommunicationDescription text
);

CREATE TABLE SCTRLREGISTER (Name text, Plugin text);

-- Messages by code and language; "{0}" takes the parameter.
CREATE TABLE SMESSAGE (MessageCode text, LangID text, MessageText text);

-- Client licences. It ships empty: a licence comes only from the maker.
CREATE TABLE SLICENSE (ClientID text, LicenseKey text, AdminDefault text, AuthorizationKey text);

-- Plug-in libraries, web services and data stores.
CREATE TABLE SLIBRARY (LibraryName text, LibraryFileBinary bytea);
CREATE TABLE SSERVICE (ServiceRouteName text, ServiceClass text, ServiceAssembly text);
CREATE TABLE SSTORE (StoreName text, StoreQuery text);

INSERT INTO PCMEPAPPCONFIG (ConfigName, Value, Active) VALUES
    ('SYSCEKACTIVEDAYS', '0', '1'),
    ('SYSMAILHOST', '127.0.0.1', '1'),
    ('SYSMAILPORT', '2525', '1'),
    ('SYSMAILFROM', 'noreply@localhost', '1');

INSERT INTO PCMEPGENPARAM (Parameter, Value1, Value2) VALUES
    ('MAILCOMMUNICATION', '0010', NULL),
    ('SUBJECTMAILCHANGEPASS', 'Your password has been changed', NULL),
    ('BODYMAILCHANGEPASS', '<p>Dear @FullName,</p><p>the password of user @UserName was changed on @ChangeDate.</p>', NULL),
    ('PCMEPUSERGENERATEMAIL', 'SUBJECT', 'Your user account'),
    ('PCMEPUSERGENERATEMAIL', 'BODY', '<p>Employee @EmployeeID: your user @UserName (@UserType) has the password @Password (hint: @PasswordHit).</p><p>Roles: @Roles. Profile: @Profile. Made by @CreateBy on @ChangeDate.</p>');

INSERT INTO SMESSAGE (MessageCode, LangID, MessageText) VALUES
    ('BSNOACTIV', 'EN', 'Your user has not signed in for {0} days. Please contact your administrator.'),
    ('PASSLESSCICLE', 'EN', 'The new password must differ from your last {0} passwords.'),
    ('ERECUNEW', 'EN', 'Your account has been created. {0}'),
    ('000005', 'EN', 'An error occurred: {0}'),
    ('NOUSER', 'EN', 'The user does not exist.'),
    ('ERECUSTT', 'EN', 'Your personal data has been created or updated.'),
    ('ERECUACT', 'EN', 'Your activity data has been created or updated.'),
    ('BSCHANGEPASS', 'EN', 'Please change your password.'),
    ('BSLASTLOG', 'EN', 'Your last login was on {0}. ');
