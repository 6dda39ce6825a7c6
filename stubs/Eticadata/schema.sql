-- Stand-in for the Eticadata ERP's database (an outside SQL Server database): only the employees table CheckImportEticadata reads.
-- Load it into a database of its own: stubs/Phc/load.sh timetrack_eticadata stubs/Eticadata/schema.sql; the setting
-- EticadataConnectionString is then "Data Source=127.0.0.1;Initial Catalog=timetrack_eticadata;User ID=timetrack;Password=timetrack".
CREATE TABLE [Funcionarios] (
    [Codigo] nvarchar(50) NOT NULL,
    [Nome] nvarchar(255) NULL,
    [Email] nvarchar(255) NULL
)
GO
