/* The wiki's tables, columns as the DAL2 mappings of Topic.cs, Comment.cs, Configuration.cs,
   TopicVersion.cs and TopicPermission.cs give them. PublishDate, ExpireDate and IndexDate are not
   mapped but are read by TopicController's queries. */
CREATE TABLE {databaseOwner}[{objectQualifier}ZenvaRel_Topic] (
    [TopicID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ModuleID] int NOT NULL,
    [UserID] int NULL,
    [ParentTopicID] int NULL,
    [DisplayOrder] int NOT NULL,
    [Name] nvarchar(max) NULL,
    [TopicContent] nvarchar(max) NULL,
    [PageTitle] nvarchar(max) NULL,
    [MetaKeywords] nvarchar(max) NULL,
    [MetaDescription] nvarchar(max) NULL,
    [UrlName] nvarchar(max) NULL,
    [UpdateDate] datetime NOT NULL,
    [CreateDate] datetime NOT NULL,
    [Published] bit NOT NULL,
    [Expanded] bit NOT NULL,
    [Enabled] bit NOT NULL,
    [AllowComment] bit NOT NULL,
    [LockComment] bit NOT NULL,
    [Deleted] bit NOT NULL,
    [PublishDate] datetime NULL,
    [ExpireDate] datetime NULL,
    [IndexDate] datetime NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}ZenvaRel_Comment] (
    [CommentID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ModuleID] int NOT NULL,
    [TopicID] int NOT NULL,
    [ParentCommentID] int NULL,
    [UserID] int NULL,
    [FirstName] nvarchar(100) NULL,
    [LastName] nvarchar(100) NULL,
    [Email] nvarchar(256) NULL,
    [Message] nvarchar(max) NULL,
    [UserHostAddress] nvarchar(50) NULL,
    [UpdateDate] datetime NOT NULL,
    [CreateDate] datetime NOT NULL,
    [Approved] bit NOT NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}ZenvaRel_Configuration] (
    [ConfigurationID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ModuleID] int NOT NULL,
    [UpdateDate] datetime NOT NULL,
    [CreateDate] datetime NOT NULL,
    [CommentActive] bit NOT NULL,
    [CommentAnonymousActive] bit NOT NULL,
    [CommentNotificationActive] bit NOT NULL,
    [CommentModerationActive] bit NOT NULL,
    [WelcomeGuide] nvarchar(max) NULL,
    [TopicNotificationActive] bit NOT NULL,
    [TopicVersionMaxItems] int NULL,
    [TopicVersionActive] bit NOT NULL,
    [MachineActive] bit NOT NULL,
    [MachineProvider] nvarchar(50) NULL,
    [MachineProvidersOpenAIAPIKey] nvarchar(200) NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}ZenvaRel_TopicVersion] (
    [TopicVersionID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TopicID] int NOT NULL,
    [Operation] int NOT NULL,
    [CreateUserID] int NULL,
    [Name] nvarchar(max) NULL,
    [TopicContent] nvarchar(max) NULL,
    [PageTitle] nvarchar(max) NULL,
    [MetaKeywords] nvarchar(max) NULL,
    [MetaDescription] nvarchar(max) NULL,
    [UrlName] nvarchar(max) NULL,
    [UpdateDate] datetime NOT NULL,
    [CreateDate] datetime NOT NULL,
    [ChangeNotes] nvarchar(max) NULL
)
GO
CREATE TABLE {databaseOwner}[{objectQualifier}ZenvaRel_TopicPermission] (
    [TopicPermissionID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ModuleID] int NOT NULL,
    [TopicID] int NULL,
    [ViewTopic] bit NULL,
    [AddTopic] bit NULL,
    [EditTopic] bit NULL,
    [DeleteTopic] bit NULL,
    [MoveTopic] bit NULL,
    [EditPermission] bit NULL,
    [RoleID] int NULL,
    [UserID] int NULL,
    [UpdateDate] datetime NOT NULL,
    [CreateDate] datetime NOT NULL
)
GO
