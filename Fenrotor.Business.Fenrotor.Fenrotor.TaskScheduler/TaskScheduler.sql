/* The task scheduler's table, columns as the DAL2 mapping of Task.cs gives them. */
CREATE TABLE {databaseOwner}[{objectQualifier}Fenrotor_TaskScheduler_Task] (
    [TaskID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ScheduleID] int NULL,
    [Name] nvarchar(200) NULL,
    [Description] nvarchar(max) NULL,
    [Command] nvarchar(max) NULL,
    [CommandType] int NOT NULL,
    [CreateDate] datetime NOT NULL,
    [UpdateDate] datetime NOT NULL,
    [MethodName] nvarchar(200) NULL,
    [TypeFullName] nvarchar(500) NULL
)
GO
