/* The optimizer's tables, columns as the LINQ to SQL mappings in Configuration.designer.cs and ViewState.cs give them. */
CREATE TABLE {databaseOwner}[{objectQualifier}SybeVik_Configuration] (
    [ConfigurationID] int IDENTITY(1,1) NOT NULL,
    [PortalID] int NOT NULL,
    [CreateDate] datetime NOT NULL,
    [UpdateDate] datetime NOT NULL,
    [RowVersion] rowversion NOT NULL,
    [ViewStateActive] bit NOT NULL,
    [ViewStateStorageType] int NOT NULL,
    [ViewStateStorageDuration] int NOT NULL,
    [ViewStateCompressionActive] bit NOT NULL,
    [PageTraceActive] bit NOT NULL,
    [ViewStateMinSize] int NULL,
    [ViewStateMaxSize] int NULL,
    [ViewStateStartTime] datetime NULL,
    [ViewStateStopTime] datetime NULL,
    [ViewStateTabFilter] varchar(max) NULL,
    [ViewStateUrlFilter] varchar(max) NULL,
    CONSTRAINT [PK_{objectQualifier}SybeVik_Configuration] PRIMARY KEY CLUSTERED ([ConfigurationID])
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SybeVik_ViewState] (
    [ViewStateGUID] uniqueidentifier NOT NULL,
    [Data] varchar(max) NULL,
    [CreateDate] datetime NOT NULL,
    [UpdateDate] datetime NOT NULL,
    [RowVersion] rowversion NOT NULL,
    [PortalID] int NOT NULL,
    CONSTRAINT [PK_{objectQualifier}SybeVik_ViewState] PRIMARY KEY CLUSTERED ([ViewStateGUID])
)
GO
