/* Stands in for the DNN platform (a plain stand-in): DNN's own tables, named as DNN names them, with the
   columns the stand-in keeps its site in (StandIn/SiteDatabase.cs). The host runs it first on the empty
   database. Users carries the columns the store maps (Fenrotor.Business.Fenrotor.SolmeTec Customers/User.cs: UserID, Username, FirstName,
   LastName, Email) and, in place of DNN's membership tables, the password hash and the sign-in flags. */
CREATE TABLE {databaseOwner}[{objectQualifier}Users] (
    [UserID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Username] nvarchar(100) NOT NULL,
    [FirstName] nvarchar(50) NULL,
    [LastName] nvarchar(50) NULL,
    [Email] nvarchar(256) NULL,
    [DisplayName] nvarchar(128) NULL,
    [IsSuperUser] bit NOT NULL,
    [AffiliateId] int NULL,
    [IsDeleted] bit NOT NULL,
    [UpdatePassword] bit NOT NULL,
    [Password] nvarchar(128) NULL,
    [PasswordSalt] nvarchar(128) NULL,
    [IsApproved] bit NOT NULL,
    [IsLockedOut] bit NOT NULL,
    [CreatedOnDate] datetime NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}UserPortals] (
    [UserId] int NOT NULL,
    [PortalId] int NOT NULL,
    PRIMARY KEY ([UserId], [PortalId])
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}UserProfile] (
    [UserID] int NOT NULL,
    [PropertyName] nvarchar(50) NOT NULL,
    [PropertyValue] nvarchar(max) NULL,
    PRIMARY KEY ([UserID], [PropertyName])
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}Roles] (
    [RoleID] int NOT NULL PRIMARY KEY,
    [PortalID] int NULL,
    [RoleName] nvarchar(50) NOT NULL,
    [Description] nvarchar(1000) NULL,
    [IsPublic] bit NOT NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}UserRoles] (
    [UserRoleID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserID] int NOT NULL,
    [RoleID] int NOT NULL,
    [EffectiveDate] datetime NULL,
    [ExpiryDate] datetime NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}Tabs] (
    [TabID] int NOT NULL PRIMARY KEY,
    [PortalID] int NULL,
    [TabName] nvarchar(200) NOT NULL,
    [Title] nvarchar(200) NULL,
    [ParentId] int NULL,
    [TabOrder] int NOT NULL,
    [IsVisible] bit NOT NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}Modules] (
    [ModuleID] int NOT NULL PRIMARY KEY,
    [PortalID] int NULL,
    [ModuleDefID] int NOT NULL,
    [IsDeleted] bit NOT NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}TabModules] (
    [TabModuleID] int NOT NULL PRIMARY KEY,
    [TabID] int NOT NULL,
    [ModuleID] int NOT NULL,
    [PaneName] nvarchar(50) NULL,
    [ModuleTitle] nvarchar(256) NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}ModuleSettings] (
    [ModuleID] int NOT NULL,
    [SettingName] nvarchar(50) NOT NULL,
    [SettingValue] nvarchar(max) NULL,
    PRIMARY KEY ([ModuleID], [SettingName])
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}PortalSettings] (
    [PortalID] int NOT NULL,
    [SettingName] nvarchar(50) NOT NULL,
    [SettingValue] nvarchar(max) NULL,
    PRIMARY KEY ([PortalID], [SettingName])
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}Schedule] (
    [ScheduleID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TypeFullName] nvarchar(200) NOT NULL,
    [FriendlyName] nvarchar(200) NULL,
    [TimeLapse] int NOT NULL,
    [TimeLapseMeasurement] nvarchar(2) NOT NULL,
    [RetryTimeLapse] int NOT NULL,
    [RetryTimeLapseMeasurement] nvarchar(2) NOT NULL,
    [RetainHistoryNum] int NOT NULL,
    [AttachToEvent] nvarchar(50) NULL,
    [CatchUpEnabled] bit NOT NULL,
    [Enabled] bit NOT NULL,
    [ObjectDependencies] nvarchar(300) NULL,
    [Servers] nvarchar(2000) NULL,
    [ScheduleStartDate] datetime NULL,
    [NextStart] datetime NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}ScheduleHistory] (
    [ScheduleHistoryID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ScheduleID] int NOT NULL,
    [StartDate] datetime NOT NULL,
    [EndDate] datetime NULL,
    [Succeeded] bit NULL,
    [LogNotes] nvarchar(max) NULL,
    [NextStart] datetime NULL,
    [Server] nvarchar(150) NULL
)
GO
