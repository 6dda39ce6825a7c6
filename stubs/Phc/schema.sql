-- Stand-in for the PHC ERP's database (an outside SQL Server database): only the tables the service's PHC tasks read and write.
-- Load it into a database of its own: stubs/Phc/load.sh [database] (default timetrack_phc); the service row's apiUrl is then
-- "Data Source=127.0.0.1;Initial Catalog=timetrack_phc", its sqlLogin/sqlPass timetrack/timetrack.
CREATE TABLE [u_canteenemployees] (
    [number] int NOT NULL,
    [lunchAllowed] bit NULL DEFAULT 0,
    [lunchEntryAllowed] bit NULL DEFAULT 0
)
GO

CREATE TABLE [u_canteenmeals] (
    [number] int NOT NULL,
    [date] datetime NULL
)
GO

CREATE TABLE [u_canteenpayments] (
    [number] int NOT NULL,
    [paymentDate] datetime NULL
)
GO

CREATE TABLE [u_machines] (
    [code] nvarchar(50) NOT NULL,
    [name] nvarchar(255) NULL
)
GO

CREATE TABLE [u_tasks] (
    [code] nvarchar(50) NOT NULL,
    [name] nvarchar(255) NULL
)
GO
