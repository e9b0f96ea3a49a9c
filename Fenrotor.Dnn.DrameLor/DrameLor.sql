/* The block module's content table, columns as the DAL2 mappings of Content and ContentVersion give them:
   a module's published row has no Version; its kept earlier HTMLs are rows with a Version. */
CREATE TABLE {databaseOwner}[{objectQualifier}DrameLor_Content] (
    [ContentID] int IDENTITY(1,1) NOT NULL,
    [ModuleID] int NOT NULL,
    [Html] nvarchar(max) NULL,
    [Published] bit NOT NULL,
    [Version] int NULL,
    [CreateDate] datetime NOT NULL,
    [CreatedByUserID] int NOT NULL,
    [UpdateDate] datetime NOT NULL,
    [UpdatedByUserID] int NOT NULL,
    CONSTRAINT [PK_{objectQualifier}DrameLor_Content] PRIMARY KEY CLUSTERED ([ContentID])
)
GO
