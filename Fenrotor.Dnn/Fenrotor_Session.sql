/* The session store's table (SessionStore, appSetting SessionProvider = "table"), columns as its SQL uses them. */
CREATE TABLE {databaseOwner}[{objectQualifier}Fenrotor_Session] (
    [SessionID] nvarchar(88) NOT NULL,
    [Value] nvarchar(max) NULL,
    [ExpirationDate] datetime NOT NULL,
    CONSTRAINT [PK_{objectQualifier}Fenrotor_Session] PRIMARY KEY CLUSTERED ([SessionID])
)
GO
