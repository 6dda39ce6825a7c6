-- time.track database schema (T-SQL). One CREATE TABLE per table, in alphabetical order, each followed by GO.
-- Fixed rows a job needs follow their table. Ids are uniqueidentifier; flags bit; minutes int; dates datetime.

CREATE TABLE [Absences] (
    [idAbsences] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [numberDays] decimal(18,2) NULL,
    [reason] uniqueidentifier NULL,
    [comments] nvarchar(max) NULL,
    [approved] bit NULL DEFAULT 0,
    [approvedBySuperior] bit NULL DEFAULT 0,
    [hours] int NULL,
    [minutes] int NULL,
    [justify] nvarchar(max) NULL,
    [idEmployees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Absences] PRIMARY KEY ([idAbsences])
)
GO

CREATE TABLE [AbsencesJustification] (
    [idAbsencesJustification] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idAbsences] uniqueidentifier NULL,
    [path] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AbsencesJustification] PRIMARY KEY ([idAbsencesJustification])
)
GO

CREATE TABLE [AcademicDegree] (
    [idAcademicDegree] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AcademicDegree] PRIMARY KEY ([idAcademicDegree])
)
GO

CREATE TABLE [AccessZones] (
    [idAccessZones] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AccessZones] PRIMARY KEY ([idAccessZones])
)
GO

CREATE TABLE [AccessZonesDevices] (
    [idAccessZonesDevices] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idAccessZones] uniqueidentifier NULL,
    [idDevices] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AccessZonesDevices] PRIMARY KEY ([idAccessZonesDevices])
)
GO

CREATE TABLE [Accounts] (
    [Account_id] nvarchar(50) NOT NULL,
    [AccountType_id] nvarchar(50) NULL,
    [ExpirationDate] datetime NULL,
    [ModuleService] nvarchar(255) NULL,
    [state] int NULL,
    CONSTRAINT [PK_Accounts] PRIMARY KEY ([Account_id])
)
GO

CREATE TABLE [Alarm] (
    [idAlarm] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [time] nvarchar(10) NULL,
    [date] datetime NULL,
    [active] bit NULL DEFAULT 0,
    [repeat] bit NULL DEFAULT 0,
    [daysToRepeat] nvarchar(50) NULL,
    [secondsToPlay] int NULL,
    [allDevices] bit NULL DEFAULT 0,
    [devicesIds] nvarchar(max) NULL,
    [relay] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Alarm] PRIMARY KEY ([idAlarm])
)
GO

CREATE TABLE [Alerts] (
    [idAlerts] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idAlertType] uniqueidentifier NULL,
    [name] nvarchar(255) NULL,
    [time] nvarchar(10) NULL,
    [date] datetime NULL,
    [active] bit NULL DEFAULT 0,
    [repeat] bit NULL DEFAULT 0,
    [daysToRepeat] nvarchar(50) NULL,
    [sendToEmployees] bit NULL DEFAULT 0,
    [employeesSubjectTemplate] nvarchar(max) NULL,
    [employeesBodyTemplate] nvarchar(max) NULL,
    [sendToSuperior] bit NULL DEFAULT 0,
    [superiorSubjectTemplate] nvarchar(max) NULL,
    [superiorBodyTemplate] nvarchar(max) NULL,
    [oneTimePerMonth] bit NULL DEFAULT 0,
    [dayOfMonth] int NULL,
    [properties] nvarchar(max) NULL,
    [lastProcess] datetime NULL,
    [sendToSpecificEmail] nvarchar(max) NULL,
    [sendToSpecificSMS] nvarchar(max) NULL,
    [sendToEmployeesSMS] bit NULL DEFAULT 0,
    [sendToSuperiorSMS] bit NULL DEFAULT 0,
    [associateWithNewEmployees] bit NULL DEFAULT 0,
    [onlySendIfEmployeeHasFingerPrint] bit NULL DEFAULT 0,
    [onlySendOnScheduledTime] bit NULL DEFAULT 0,
    [mergeEmailsIntoOne] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Alerts] PRIMARY KEY ([idAlerts])
)
GO

CREATE TABLE [AlertsEmail] (
    [idAlertsEmail] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployeesAlerts] uniqueidentifier NULL,
    [emailsToSend] nvarchar(max) NULL,
    [subjecToSend] nvarchar(max) NULL,
    [bodyToSend] nvarchar(max) NULL,
    [attachPath] nvarchar(max) NULL,
    [dateSend] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AlertsEmail] PRIMARY KEY ([idAlertsEmail])
)
GO

CREATE TABLE [AlertsEmailTemplates] (
    [idAlertsEmailTemplates] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [subject] nvarchar(max) NULL,
    [body] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AlertsEmailTemplates] PRIMARY KEY ([idAlertsEmailTemplates])
)
GO

CREATE TABLE [AlertsSMS] (
    [idAlertsSMS] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployeesAlerts] uniqueidentifier NULL,
    [numberToSend] nvarchar(50) NULL,
    [messageToSend] nvarchar(max) NULL,
    [dateSend] datetime NULL,
    [dateConfirmation] datetime NULL,
    [id] nvarchar(100) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AlertsSMS] PRIMARY KEY ([idAlertsSMS])
)
GO

CREATE TABLE [AlertsType] (
    [idAlertsType] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AlertsType] PRIMARY KEY ([idAlertsType])
)
GO
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f10', 'Customer visit')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f11', 'Employee on visitor timetrack')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f12', 'Late out')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f13', 'Device not sync')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f15', 'Immediate alert')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f16', 'Temperature')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f18', 'Schedule outside movement')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f19', 'Schedule outside movements')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f24', 'Below lacks')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f32', 'Access restriction (zone not full)')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f33', 'Access restriction (zone full)')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f34', 'Passage on vacations')
INSERT INTO [AlertsType] ([idAlertsType], [name]) VALUES ('08d8268f-7d1f-4cc5-9380-0238302a9f36', 'Employee entry exit dependencies')
GO

CREATE TABLE [Approvals] (
    [idApprovals] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [typeOfApproval] nvarchar(50) NULL,
    [idGeneral] uniqueidentifier NULL,
    [idEmployeesWhoApproved] nvarchar(max) NULL,
    [numberOfApprovals] int NULL,
    [levelOfApproval] int NULL,
    [approved] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Approvals] PRIMARY KEY ([idApprovals])
)
GO

CREATE TABLE [AptitudeExams] (
    [idAptitudeExams] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AptitudeExams] PRIMARY KEY ([idAptitudeExams])
)
GO

CREATE TABLE [AptitudeExamsEmployee] (
    [idAptitudeExamsEmployee] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idAptitudeExam] uniqueidentifier NULL,
    [idEmployee] uniqueidentifier NULL,
    [expirationDate] datetime NULL,
    [exameDate] datetime NULL,
    [description] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_AptitudeExamsEmployee] PRIMARY KEY ([idAptitudeExamsEmployee])
)
GO

CREATE TABLE [CanteenMoviments] (
    [idCanteenMoviments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [date] datetime NULL,
    [exported] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_CanteenMoviments] PRIMARY KEY ([idCanteenMoviments])
)
GO

CREATE TABLE [CareerFunction] (
    [idCareerFunction] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_CareerFunction] PRIMARY KEY ([idCareerFunction])
)
GO

CREATE TABLE [City] (
    [idCity] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_City] PRIMARY KEY ([idCity])
)
GO

CREATE TABLE [CloudService] (
    [idCloudService] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idCloudServiceType] uniqueidentifier NULL,
    [name] nvarchar(255) NULL,
    [active] bit NULL DEFAULT 0,
    [repeat] bit NULL DEFAULT 0,
    [date] datetime NULL,
    [daysToRepeat] nvarchar(50) NULL,
    [time] nvarchar(10) NULL,
    [repeatTime] bit NULL DEFAULT 0,
    [timeToRepeat] nvarchar(10) NULL,
    [repeatDuration] nvarchar(10) NULL,
    [nextRun] datetime NULL,
    [lastRun] datetime NULL,
    [numberDaysBack] int NULL,
    [allEmployees] bit NULL DEFAULT 0,
    [apiUrl] nvarchar(max) NULL,
    [sqlLogin] nvarchar(255) NULL,
    [sqlPass] nvarchar(255) NULL,
    [companyCode] nvarchar(50) NULL,
    [onlyFromLastExport] bit NULL DEFAULT 0,
    [fileName] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_CloudService] PRIMARY KEY ([idCloudService])
)
GO

CREATE TABLE [CloudServiceEmployees] (
    [idCloudServiceEmployees] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idCloudService] uniqueidentifier NULL,
    [idEmployees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_CloudServiceEmployees] PRIMARY KEY ([idCloudServiceEmployees])
)
GO

CREATE TABLE [CloudServiceTask] (
    [idCloudServiceTask] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idCloudService] uniqueidentifier NULL,
    [success] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_CloudServiceTask] PRIMARY KEY ([idCloudServiceTask])
)
GO

CREATE TABLE [CloudServiceType] (
    [idCloudServiceType] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_CloudServiceType] PRIMARY KEY ([idCloudServiceType])
)
GO
INSERT INTO [CloudServiceType] ([idCloudServiceType], [name]) VALUES ('23b969b5-500c-4d36-9922-059586f2e2fc', 'Statistics')
INSERT INTO [CloudServiceType] ([idCloudServiceType], [name]) VALUES ('6873f7f2-e8c2-4629-8b64-caa930dbdcb8', 'Import movements')
INSERT INTO [CloudServiceType] ([idCloudServiceType], [name]) VALUES ('7d01f826-bdfd-41da-b566-d086514c4c6c', 'Recalculate data')
INSERT INTO [CloudServiceType] ([idCloudServiceType], [name]) VALUES ('88f5304b-b660-484f-b31b-e81493ccd8cd', 'Recalculate movements')
GO

CREATE TABLE [CompensatoryBreakManualAdjustments] (
    [idCompensatoryBreakManualAdjustments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [date] datetime NULL,
    [balance] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_CompensatoryBreakManualAdjustments] PRIMARY KEY ([idCompensatoryBreakManualAdjustments])
)
GO

CREATE TABLE [Contingent] (
    [idContingent] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [travelBreak] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Contingent] PRIMARY KEY ([idContingent])
)
GO

CREATE TABLE [Contracts] (
    [idContract] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Contracts] PRIMARY KEY ([idContract])
)
GO

CREATE TABLE [CountPeopleRegister] (
    [idCountPeopleRegister] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idDevices] uniqueidentifier NULL,
    [entryValue] int NULL DEFAULT 0,
    [exitValue] int NULL DEFAULT 0,
    [date] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_CountPeopleRegister] PRIMARY KEY ([idCountPeopleRegister])
)
GO

CREATE TABLE [Country] (
    [idCountry] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Country] PRIMARY KEY ([idCountry])
)
GO

CREATE TABLE [Department] (
    [idDepartment] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [code] nvarchar(50) NULL,
    [name] nvarchar(255) NULL,
    [description] nvarchar(max) NULL,
    [idFather] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Department] PRIMARY KEY ([idDepartment])
)
GO

CREATE TABLE [Devices] (
    [idDevices] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [number] int NULL DEFAULT 0,
    [name] nvarchar(255) NULL,
    [location] nvarchar(255) NULL,
    [code] nvarchar(50) NULL,
    [type] uniqueidentifier NULL,
    [ipAddress] nvarchar(50) NULL,
    [port] int NULL DEFAULT 0,
    [portNumber] int NULL DEFAULT 0,
    [password] int NULL DEFAULT 0,
    [serialNumber] nvarchar(50) NULL,
    [ethernet] bit NULL DEFAULT 0,
    [isGPRS] bit NULL DEFAULT 0,
    [gprsPort] int NULL DEFAULT 0,
    [isAdms] bit NULL DEFAULT 0,
    [timerInterval] int NULL DEFAULT 0,
    [deviceTimeZone] int NULL DEFAULT 0,
    [valueAddInSummerTime] int NULL DEFAULT 0,
    [addHoursInDaylightSavings] bit NULL DEFAULT 0,
    [communicationLogin] nvarchar(255) NULL,
    [communicationPassword] nvarchar(255) NULL,
    [anvizMode] int NULL DEFAULT 0,
    [supremaMode] int NULL DEFAULT 0,
    [isTimeDevice] bit NULL DEFAULT 1,
    [isAccessDevice] bit NULL DEFAULT 1,
    [allMovsTimeAndAccess] bit NULL DEFAULT 0,
    [timeAndAccessMovementDefinedInDevice] bit NULL DEFAULT 0,
    [exclusiveTaskDevice] bit NULL DEFAULT 0,
    [deleteMovimentsAfterImport] bit NULL DEFAULT 0,
    [isIntegrated] bit NULL DEFAULT 0,
    [needCardConversion] bit NULL DEFAULT 0,
    [needSentTwoCards] bit NULL DEFAULT 0,
    [numberToAddTwoCards] int NULL DEFAULT 0,
    [useGroups] bit NULL DEFAULT 0,
    [idCostCenter] uniqueidentifier NULL,
    [enable] bit NULL DEFAULT 1,
    [lastCommunication] datetime NULL,
    [lastEmailSend] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Devices] PRIMARY KEY ([idDevices])
)
GO
CREATE TABLE [Documents] (
    [idDocuments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [path] nvarchar(max) NULL,
    [idEmployee] uniqueidentifier NULL,
    [documentBytes] varbinary(max) NULL,
    [expirationDate] datetime NULL,
    [idDocumentsType] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Documents] PRIMARY KEY ([idDocuments])
)
GO

CREATE TABLE [DocumentsType] (
    [id] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_DocumentsType] PRIMARY KEY ([id])
)
GO

CREATE TABLE [EmployeeAbsences] (
    [idEmployeeAbsences] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [idAbsences] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeAbsences] PRIMARY KEY ([idEmployeeAbsences])
)
GO

CREATE TABLE [EmployeeActivation] (
    [idActivation] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [state] nvarchar(50) NULL,
    [data] datetime NULL,
    [idEmployee] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeActivation] PRIMARY KEY ([idActivation])
)
GO

CREATE TABLE [EmployeeCareerFunction] (
    [idEmployeeCareerFunction] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [idCareerFunction] uniqueidentifier NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeCareerFunction] PRIMARY KEY ([idEmployeeCareerFunction])
)
GO

CREATE TABLE [EmployeeContract] (
    [idEmployeeContract] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idContract] uniqueidentifier NULL,
    [idEmployee] uniqueidentifier NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeContract] PRIMARY KEY ([idEmployeeContract])
)
GO

CREATE TABLE [EmployeeOperationalSkill] (
    [idEmployeeOperationalSkill] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idOperationalRequirements] uniqueidentifier NULL,
    [dateEnd] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeOperationalSkill] PRIMARY KEY ([idEmployeeOperationalSkill])
)
GO

CREATE TABLE [EmployeeProfile] (
    [idEmployeeProfile] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeProfile] PRIMARY KEY ([idEmployeeProfile])
)
GO

CREATE TABLE [Employees] (
    [idEmployees] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [number] int NULL,
    [name] nvarchar(255) NULL,
    [gender] int NULL DEFAULT 0,
    [deficiency] bit NULL DEFAULT 0,
    [dateBirth] nvarchar(max) NULL,
    [idDepartment] uniqueidentifier NULL,
    [idProfile] uniqueidentifier NULL,
    [fiscalNumber] nvarchar(50) NULL,
    [identityTicket] nvarchar(50) NULL,
    [identityTicketDate] datetime NULL,
    [identityTicketCity] uniqueidentifier NULL,
    [passportNumber] nvarchar(50) NULL,
    [passportCountry] uniqueidentifier NULL,
    [joinDate] nvarchar(max) NULL,
    [nationality] uniqueidentifier NULL,
    [address] nvarchar(255) NULL,
    [postalCode] nvarchar(50) NULL,
    [companyMobilePhone] nvarchar(max) NULL,
    [city] uniqueidentifier NULL,
    [country] uniqueidentifier NULL,
    [personalHousePhone] nvarchar(50) NULL,
    [personalMobilePhone] nvarchar(max) NULL,
    [personalEmail] nvarchar(max) NULL,
    [companyPhone] nvarchar(50) NULL,
    [companyEmail] nvarchar(max) NULL,
    [password] nvarchar(255) NULL,
    [photo] nvarchar(255) NULL,
    [emergencyName1] nvarchar(255) NULL,
    [emergencyPhone1] nvarchar(50) NULL,
    [emergencyName2] nvarchar(255) NULL,
    [emergencyPhone2] nvarchar(50) NULL,
    [bloodType] nvarchar(50) NULL,
    [enable] bit NULL DEFAULT 0,
    [oldEmployee] bit NULL DEFAULT 0,
    [deleted] bit NULL DEFAULT 0,
    [hasAccess] bit NULL DEFAULT 0,
    [notes] nvarchar(max) NULL,
    [socialSecurity] nvarchar(50) NULL,
    [idAcademicDegree] uniqueidentifier NULL,
    [workType] nvarchar(255) NULL,
    [rhEmployeeNumber] nvarchar(50) NULL,
    [activeDirName] nvarchar(255) NULL,
    [dependenceNumber] nvarchar(50) NULL,
    [nib] nvarchar(50) NULL,
    [nib2] nvarchar(50) NULL,
    [nib3] nvarchar(50) NULL,
    [nib4] nvarchar(50) NULL,
    [deviceName] nvarchar(255) NULL,
    [maritalStatus] int NULL DEFAULT 0,
    [ignoreHolidays] bit NULL DEFAULT 0,
    [devicePrivilege] int NULL DEFAULT 0,
    [minWeekHours] nvarchar(50) NULL,
    [hoursPackage] bit NULL DEFAULT 0,
    [vigilantNumber] nvarchar(50) NULL,
    [typeID1] nvarchar(50) NULL,
    [typeID2] nvarchar(50) NULL,
    [initials] nvarchar(50) NULL,
    [removeLunchHour] bit NULL DEFAULT 0,
    [price] decimal(18,2) NULL,
    [removeLunchHourWithoutMoviments] bit NULL DEFAULT 0,
    [workCity] nvarchar(255) NULL,
    [publicFunctionJoinDate] nvarchar(max) NULL,
    [professionalSituation] nvarchar(255) NULL,
    [numberProfessionalSituation] nvarchar(50) NULL,
    [ignoreExtraHours] bit NULL DEFAULT 0,
    [taskManagementDifferentValue] bit NULL DEFAULT 0,
    [taskManagementIndexType] int NULL DEFAULT 0,
    [taskManagementIndexValue] decimal(18,2) NULL,
    [typeOfApproval] int NULL DEFAULT 0,
    [differentPackageHoursConfigurations] bit NULL DEFAULT 0,
    [differentParameters] bit NULL DEFAULT 0,
    [deviceNumber] nvarchar(50) NULL,
    [exitDate] datetime NULL,
    [a1] nvarchar(255) NULL,
    [differentTypeExtraHours] bit NULL DEFAULT 0,
    [dislocated] bit NULL DEFAULT 0,
    [measure] nvarchar(50) NULL,
    [measureDescription] nvarchar(255) NULL,
    [humanResourcesArea] nvarchar(50) NULL,
    [humanResourcesAreaDescription] nvarchar(255) NULL,
    [humanResourcesSubarea] nvarchar(50) NULL,
    [humanResourcesSubareaDescription] nvarchar(255) NULL,
    [employeeGroup] nvarchar(50) NULL,
    [employeeGroupDescription] nvarchar(255) NULL,
    [employeeSubgroup] nvarchar(50) NULL,
    [employeeSubgroupDescription] nvarchar(255) NULL,
    [processingArea] nvarchar(50) NULL,
    [processingAreaDescription] nvarchar(255) NULL,
    [position] nvarchar(50) NULL,
    [positionDescription] nvarchar(255) NULL,
    [profession] nvarchar(50) NULL,
    [professionDescription] nvarchar(255) NULL,
    [isPensioner] bit NULL DEFAULT 0,
    [isDeceased] bit NULL DEFAULT 0,
    [companyNumber] nvarchar(50) NULL,
    [idCostCenter] uniqueidentifier NULL,
    [pharmaceuticalAssociationRegistrationNumber] nvarchar(50) NULL,
    [pharmaceuticalAssociationProfessionalCard] nvarchar(50) NULL,
    [insuranceType] nvarchar(255) NULL,
    [insuranceCompany] nvarchar(255) NULL,
    [insurancePolicy] nvarchar(255) NULL,
    [insuranceStartDate] datetime NULL,
    [insuranceEndDate] datetime NULL,
    [id_ScalesServices] uniqueidentifier NULL,
    [idEmployeePreferences] uniqueidentifier NULL,
    [idSuperior] uniqueidentifier NULL,
    [imported] bit NULL DEFAULT 0,
    [showdata] bit NULL DEFAULT 0,
    [recicleDate] datetime NULL,
    [quadro] nvarchar(50) NULL,
    [auxiliar] nvarchar(10) NULL,
    [paymentDate] datetime NULL,
    [lunchAllowed] bit NULL DEFAULT 0,
    [lunchEntryAllowed] bit NULL DEFAULT 0,
    [allowAllZones] int NULL DEFAULT 0,
    [proofOfLifeDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Employees] PRIMARY KEY ([idEmployees])
)
GO
INSERT INTO [Employees] ([idEmployees], [number], [name], [enable], [typeOfApproval]) VALUES ('2f890c23-f934-4b95-ad6d-8a7cbda52b22', 0, 'System', 0, 0)
GO

CREATE TABLE [EmployeesAlerts] (
    [idEmployeesAlerts] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idAlerts] uniqueidentifier NULL,
    [lastProcess] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesAlerts] PRIMARY KEY ([idEmployeesAlerts])
)
GO

CREATE TABLE [EmployeesAutomaticInsOuts] (
    [idEmployeesAutomaticInsOuts] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [accordingToSchedule] bit NULL DEFAULT 0,
    [movimentType] nvarchar(50) NULL,
    [time] nvarchar(10) NULL,
    [beginDate] datetime NULL,
    [endDate] datetime NULL,
    [active] bit NULL DEFAULT 0,
    [repeat] bit NULL DEFAULT 0,
    [daysToRepeat] nvarchar(50) NULL,
    [lastRun] datetime NULL,
    [onlyAddIfHaveMovements] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesAutomaticInsOuts] PRIMARY KEY ([idEmployeesAutomaticInsOuts])
)
GO

CREATE TABLE [EmployeesBioPhoto] (
    [idEmployeesBioPhoto] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesBioPhoto] PRIMARY KEY ([idEmployeesBioPhoto])
)
GO

CREATE TABLE [EmployeesContingent] (
    [idEmployeesContingent] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idContingent] uniqueidentifier NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [calcValues] int NULL,
    [fixedValue] decimal(18,2) NULL,
    [period] int NULL,
    [daysOrHours] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesContingent] PRIMARY KEY ([idEmployeesContingent])
)
GO

CREATE TABLE [EmployeesContingentValues] (
    [idEmployeesContingentValues] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployeesContingent] uniqueidentifier NULL,
    [idEmployees] uniqueidentifier NULL,
    [idContingent] uniqueidentifier NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [balanceDays] decimal(18,2) NULL,
    [balanceHours] decimal(18,2) NULL,
    [usedDays] decimal(18,2) NULL,
    [usedHours] decimal(18,2) NULL,
    [manual] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesContingentValues] PRIMARY KEY ([idEmployeesContingentValues])
)
GO

CREATE TABLE [EmployeesDataChanged] (
    [idEmployeesDataChanged] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [name] nvarchar(255) NULL,
    [value] nvarchar(max) NULL,
    [oldValue] nvarchar(max) NULL,
    [approved] bit NULL DEFAULT 0,
    [idUsers] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesDataChanged] PRIMARY KEY ([idEmployeesDataChanged])
)
GO

CREATE TABLE [EmployeesDependencies] (
    [idEmployeesDependencies] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idEmployeesDependency] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesDependencies] PRIMARY KEY ([idEmployeesDependencies])
)
GO

CREATE TABLE [EmployeesFace] (
    [idEmployeesFace] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesFace] PRIMARY KEY ([idEmployeesFace])
)
GO

CREATE TABLE [EmployeesFaceVisibleLight] (
    [idEmployeesFaceVisibleLight] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesFaceVisibleLight] PRIMARY KEY ([idEmployeesFaceVisibleLight])
)
GO

CREATE TABLE [EmployeesFingerPrint] (
    [idEmployeesFingerPrint] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesFingerPrint] PRIMARY KEY ([idEmployeesFingerPrint])
)
GO

CREATE TABLE [EmployeeSkill] (
    [idEmployeeSkill] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [idSkill] uniqueidentifier NULL,
    [dateEnd] datetime NULL,
    [recicleDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeSkill] PRIMARY KEY ([idEmployeeSkill])
)
GO

CREATE TABLE [EmployeesMonthBalance] (
    [idEmployeesMonthBalance] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [balance] int NULL,
    [month] int NULL,
    [year] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesMonthBalance] PRIMARY KEY ([idEmployeesMonthBalance])
)
GO

CREATE TABLE [EmployeesNotAllowVacations] (
    [idEmployeesNotAllowVacations] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesNotAllowVacations] PRIMARY KEY ([idEmployeesNotAllowVacations])
)
GO

CREATE TABLE [EmployeesPackageHours] (
    [idEmployeesPackageHours] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [name] nvarchar(255) NULL,
    [value] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesPackageHours] PRIMARY KEY ([idEmployeesPackageHours])
)
GO

CREATE TABLE [EmployeesParameters] (
    [idEmployeesParameters] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [name] nvarchar(255) NULL,
    [value] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesParameters] PRIMARY KEY ([idEmployeesParameters])
)
GO

CREATE TABLE [EmployeesPicture] (
    [idEmployeesPictures] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [imageName] nvarchar(255) NULL,
    [imageBytes] varbinary(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesPicture] PRIMARY KEY ([idEmployeesPictures])
)
GO

CREATE TABLE [EmployeesQRCode] (
    [idEmployeesQRCode] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [imageName] nvarchar(255) NULL,
    [imageBytes] varbinary(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesQRCode] PRIMARY KEY ([idEmployeesQRCode])
)
GO

CREATE TABLE [EmployeesRfidCards] (
    [idEmployeesRfidCards] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idRfidCards] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesRfidCards] PRIMARY KEY ([idEmployeesRfidCards])
)
GO

CREATE TABLE [EmployeesSalary] (
    [idEmployeesSalary] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idSalaryType] uniqueidentifier NULL,
    [idEmployees] uniqueidentifier NULL,
    [date] datetime NULL,
    [value] decimal(18,2) NULL,
    [documentName] nvarchar(255) NULL,
    [documentBytes] varbinary(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesSalary] PRIMARY KEY ([idEmployeesSalary])
)
GO

CREATE TABLE [EmployeesScalesServices] (
    [idEmployeesScalesServices] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [id_ScalesServices] uniqueidentifier NULL,
    [percentage] int NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesScalesServices] PRIMARY KEY ([idEmployeesScalesServices])
)
GO

CREATE TABLE [EmployeesTaskManagement] (
    [idEmployeesTaskManagement] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idTaskManagement] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesTaskManagement] PRIMARY KEY ([idEmployeesTaskManagement])
)
GO

CREATE TABLE [EmployeesTaskManagementIndex] (
    [idEmployeesTaskManagementIndex] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idTaskManagement] uniqueidentifier NULL,
    [taskManagementIndexType] int NULL,
    [taskManagementIndexValue] decimal(18,2) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesTaskManagementIndex] PRIMARY KEY ([idEmployeesTaskManagementIndex])
)
GO

CREATE TABLE [EmployeesTypeExtraHours] (
    [idEmployeesTypeExtraHours] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idTypeExtraHours] uniqueidentifier NULL,
    [factor] decimal(18,2) NULL,
    [numberHours] int NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesTypeExtraHours] PRIMARY KEY ([idEmployeesTypeExtraHours])
)
GO

CREATE TABLE [EmployeeSuperior] (
    [idEmployeeSuperior] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idEmployeesSuperior] uniqueidentifier NULL,
    [level] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeSuperior] PRIMARY KEY ([idEmployeeSuperior])
)
GO

CREATE TABLE [EmployeesZones] (
    [idEmployeesZones] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idZones] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeesZones] PRIMARY KEY ([idEmployeesZones])
)
GO

CREATE TABLE [EmployeeVacations] (
    [idEmployeeVacations] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idVacations] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeVacations] PRIMARY KEY ([idEmployeeVacations])
)
GO

CREATE TABLE [EmployeeWarnings] (
    [idEmployeeWarnings] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idWarnings] uniqueidentifier NULL,
    [active] int NULL,
    [readed] bit NULL DEFAULT 0,
    [dateReaded] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeWarnings] PRIMARY KEY ([idEmployeeWarnings])
)
GO

CREATE TABLE [EmployeeWorkResume] (
    [idEmployeeWorkResume] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [EmployeeName] nvarchar(255) NULL,
    [MinWorkHours] nvarchar(50) NULL,
    [EffectiveWorkHours] nvarchar(50) NULL,
    [ExtraHours] nvarchar(50) NULL,
    [BalanceHours] nvarchar(50) NULL,
    [PackageHours] nvarchar(50) NULL,
    [IgnoredHours] nvarchar(50) NULL,
    [LateTimeHours] nvarchar(50) NULL,
    [CompensationHours] nvarchar(50) NULL,
    [Approved] bit NULL DEFAULT 0,
    [Validated] bit NULL DEFAULT 0,
    [HasErrors] bit NULL DEFAULT 0,
    [Recalculated] bit NULL DEFAULT 0,
    [Month] int NULL,
    [Year] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_EmployeeWorkResume] PRIMARY KEY ([idEmployeeWorkResume])
)
GO

CREATE TABLE [Exceptions] (
    [idExceptions] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [date] datetime NULL,
    [idMoviments] uniqueidentifier NULL,
    [idExceptionsType] uniqueidentifier NULL,
    [state] int NULL DEFAULT 0,
    [description] nvarchar(max) NULL,
    [ignored] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Exceptions] PRIMARY KEY ([idExceptions])
)
GO

CREATE TABLE [ExtraHours] (
    [idExtraHours] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [date] datetime NULL,
    [refDate] datetime NULL,
    [quantity] decimal(18,2) NULL,
    [idTypeExtraHours] uniqueidentifier NULL,
    [idTypeExtraHoursByCountry] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ExtraHours] PRIMARY KEY ([idExtraHours])
)
GO

CREATE TABLE [Groups] (
    [idGroups] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [code] nvarchar(50) NULL,
    [name] nvarchar(255) NULL,
    [description] nvarchar(max) NULL,
    [enable] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Groups] PRIMARY KEY ([idGroups])
)
GO

CREATE TABLE [GroupsEmployees] (
    [idGroupsEmployees] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idGroups] uniqueidentifier NULL,
    [idEmployees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_GroupsEmployees] PRIMARY KEY ([idGroupsEmployees])
)
GO

CREATE TABLE [GroupsVisitors] (
    [idGroupsVisitors] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idGroups] uniqueidentifier NULL,
    [idVisitors] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_GroupsVisitors] PRIMARY KEY ([idGroupsVisitors])
)
GO

CREATE TABLE [Holidays] (
    [idHolidays] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [day] int NULL,
    [month] int NULL,
    [year] int NULL,
    [fixed] bit NULL DEFAULT 0,
    [halfDay] bit NULL DEFAULT 0,
    [holidayCity] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Holidays] PRIMARY KEY ([idHolidays])
)
GO
CREATE TABLE [HoursPackage] (
    [idHoursPackage] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [date] datetime NULL,
    [month] int NULL,
    [year] int NULL,
    [balance] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_HoursPackage] PRIMARY KEY ([idHoursPackage])
)
GO

CREATE TABLE [HoursPackageManualAdjustments] (
    [idHoursPackageManualAdjustments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [month] int NULL,
    [year] int NULL,
    [balance] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_HoursPackageManualAdjustments] PRIMARY KEY ([idHoursPackageManualAdjustments])
)
GO

CREATE TABLE [HoursPackageRealTime] (
    [idHoursPackageRealTime] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idType] uniqueidentifier NULL,
    [date] datetime NULL,
    [nMinutes] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_HoursPackageRealTime] PRIMARY KEY ([idHoursPackageRealTime])
)
GO

CREATE TABLE [HoursPackageRealTimeResume] (
    [idHoursPackageRealResume] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idType] uniqueidentifier NULL,
    [Total] int NULL,
    [year] int NULL,
    [month] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_HoursPackageRealTimeResume] PRIMARY KEY ([idHoursPackageRealResume])
)
GO

CREATE TABLE [HoursPackageReasonsConfigurations] (
    [idHoursPackageReasonsConfigurations] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idReasons] uniqueidentifier NULL,
    [numberMinutes] int NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_HoursPackageReasonsConfigurations] PRIMARY KEY ([idHoursPackageReasonsConfigurations])
)
GO

CREATE TABLE [HoursPackageResume] (
    [idHoursPackageResume] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [total] int NULL,
    [date] datetime NULL,
    [day] int NULL,
    [month] int NULL,
    [year] int NULL,
    [approved] bit NULL,
    [idTypeHourPackageReal] uniqueidentifier NULL,
    [justificationByEmployee] bit NULL DEFAULT 0,
    [locked] bit NULL DEFAULT 0,
    [manual] bit NULL DEFAULT 0,
    [totalManual] int NULL,
    [notesByEmployee] nvarchar(max) NULL,
    [worstScenarioVacDays] int NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_HoursPackageResume] PRIMARY KEY ([idHoursPackageResume])
)
GO

CREATE TABLE [InBioDoors] (
    [idInBioDoors] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idDevices] uniqueidentifier NULL,
    [door] int NULL,
    [doorName] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_InBioDoors] PRIMARY KEY ([idInBioDoors])
)
GO

CREATE TABLE [Machines] (
    [idMachines] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [code] nvarchar(50) NULL,
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Machines] PRIMARY KEY ([idMachines])
)
GO

CREATE TABLE [MailBox] (
    [idMailBox] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idEmployeesSuperior] uniqueidentifier NULL,
    [typeMailBox] uniqueidentifier NULL,
    [occurrenceDate] datetime NULL,
    [message] nvarchar(max) NULL,
    [readed] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_MailBox] PRIMARY KEY ([idMailBox])
)
GO

CREATE TABLE [ManualSMS] (
    [idManualSMS] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [id] nvarchar(100) NULL,
    [number] nvarchar(50) NULL,
    [message] nvarchar(max) NULL,
    [dateSend] datetime NULL,
    [dateConfirmation] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ManualSMS] PRIMARY KEY ([idManualSMS])
)
GO

CREATE TABLE [ManualSMSResponses] (
    [idManualSMSResponses] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idManualSMS] uniqueidentifier NULL,
    [number] nvarchar(50) NULL,
    [message] nvarchar(max) NULL,
    [dateReceived] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ManualSMSResponses] PRIMARY KEY ([idManualSMSResponses])
)
GO

CREATE TABLE [Moviments] (
    [idMoviments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [date] datetime NULL,
    [movimentType] uniqueidentifier NULL,
    [device] uniqueidentifier NULL,
    [photo] nvarchar(max) NULL,
    [idUser] nvarchar(50) NULL,
    [comments] nvarchar(max) NULL,
    [workCode] nvarchar(50) NULL,
    [latitude] nvarchar(50) NULL,
    [longitude] nvarchar(50) NULL,
    [approved] bit NULL DEFAULT 1,
    [aprovmentLevel] int NULL DEFAULT 0,
    [isTimeMoviment] bit NULL DEFAULT 1,
    [isAccessMoviment] bit NULL DEFAULT 0,
    [trated] bit NULL DEFAULT 1,
    [insertType] int NULL DEFAULT 0,
    [manualyClassified] bit NULL DEFAULT 0,
    [justification] nvarchar(max) NULL,
    [ignoreToBreakTime] bit NULL DEFAULT 0,
    [ignoreMove] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Moviments] PRIMARY KEY ([idMoviments])
)
GO

CREATE TABLE [MovimentsDenied] (
    [idMovimentsDenied] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [idVisitors] uniqueidentifier NULL,
    [device] uniqueidentifier NULL,
    [doorID] int NULL DEFAULT 0,
    [date] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_MovimentsDenied] PRIMARY KEY ([idMovimentsDenied])
)
GO

CREATE TABLE [MovimentsFromDevice] (
    [idMovimentsFromDevice] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idDevices] uniqueidentifier NULL,
    [dwEnrollNumber] int NULL,
    [dwVerifyMode] int NULL,
    [dwInOUTMode] int NULL,
    [dwWorkCode] nvarchar(50) NULL,
    [dwDate] datetime NULL,
    [doorID] nvarchar(50) NULL,
    [tnaEvent] nvarchar(50) NULL,
    [eventType] nvarchar(50) NULL,
    [imported] bit NULL DEFAULT 0,
    [description] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_MovimentsFromDevice] PRIMARY KEY ([idMovimentsFromDevice])
)
GO

CREATE TABLE [MovimentsLogs] (
    [idMovimentsLogs] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [date] datetime NULL,
    [movimentType] uniqueidentifier NULL,
    [device] uniqueidentifier NULL,
    [workCode] nvarchar(50) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_MovimentsLogs] PRIMARY KEY ([idMovimentsLogs])
)
GO

CREATE TABLE [MovimentSuggested] (
    [idMovimentSuggested] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_MovimentSuggested] PRIMARY KEY ([idMovimentSuggested])
)
GO

CREATE TABLE [Nationality] (
    [idNationality] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Nationality] PRIMARY KEY ([idNationality])
)
GO

CREATE TABLE [OperationalRequirements] (
    [idOperationalRequirements] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_OperationalRequirements] PRIMARY KEY ([idOperationalRequirements])
)
GO

CREATE TABLE [OperatRequirementsService] (
    [idOperatRequirementsService] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idOperationalRequirements] uniqueidentifier NULL,
    [idService] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_OperatRequirementsService] PRIMARY KEY ([idOperatRequirementsService])
)
GO

CREATE TABLE [Palm] (
    [idPalm] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Palm] PRIMARY KEY ([idPalm])
)
GO

CREATE TABLE [Parameters] (
    [idParameters] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [value] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Parameters] PRIMARY KEY ([idParameters])
)
GO
CREATE TABLE [Plates] (
    [idPlates] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [plate] nvarchar(50) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Plates] PRIMARY KEY ([idPlates])
)
GO

CREATE TABLE [Polygons] (
    [idPolygons] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idZones] uniqueidentifier NULL,
    [type] nvarchar(50) NULL,
    [radius] nvarchar(50) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Polygons] PRIMARY KEY ([idPolygons])
)
GO

CREATE TABLE [PolygonsCoordinates] (
    [idPolygonsCoordinates] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idPolygons] uniqueidentifier NULL,
    [coordinates] nvarchar(100) NULL,
    [pointOrder] int NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_PolygonsCoordinates] PRIMARY KEY ([idPolygonsCoordinates])
)
GO

CREATE TABLE [Profile] (
    [idProfile] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Profile] PRIMARY KEY ([idProfile])
)
GO

CREATE TABLE [Reasons] (
    [idReasons] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [code] nvarchar(50) NULL,
    [name] nvarchar(255) NULL,
    [description] nvarchar(max) NULL,
    [abbreviation] nvarchar(50) NULL,
    [backColor] nvarchar(50) NULL,
    [textColor] nvarchar(50) NULL,
    [backColorWhenMovements] nvarchar(50) NULL,
    [textColorWhenMovements] nvarchar(50) NULL,
    [absenceTimeIsAddedToTheEffectiveHoursColumn] bit NULL DEFAULT 0,
    [addAbsencesOnHolidaysIfHaveSchedule] bit NULL DEFAULT 0,
    [addToEffectiveHours] bit NULL DEFAULT 0,
    [alertsWhenMovements] bit NULL DEFAULT 0,
    [backColorYellowExportGerhup] bit NULL DEFAULT 0,
    [countAbsenteeism] bit NULL DEFAULT 0,
    [countAsDayOff] bit NULL DEFAULT 0,
    [countBalanceReport] bit NULL DEFAULT 0,
    [countToEffectiveHours] bit NULL DEFAULT 0,
    [countToMealAllowance] bit NULL DEFAULT 0,
    [deleteVacationDay] bit NULL DEFAULT 0,
    [differentColorsWhenMovements] bit NULL DEFAULT 0,
    [discountBalanceReport] bit NULL DEFAULT 0,
    [discountFromCompensatoryBreak] bit NULL DEFAULT 0,
    [discountFromExpectedHours] bit NULL DEFAULT 0,
    [discountFromPackageHours] bit NULL DEFAULT 0,
    [discountFromSalary] bit NULL DEFAULT 0,
    [discountFromVacations] bit NULL DEFAULT 0,
    [discountFromVacationsNextYear] bit NULL DEFAULT 0,
    [discountMealAllowance] bit NULL DEFAULT 0,
    [exportedInDays] bit NULL DEFAULT 0,
    [groupOnExport] bit NULL DEFAULT 0,
    [isExported] bit NULL DEFAULT 0,
    [justifiedAbsences] bit NULL DEFAULT 0,
    [mandatoryAddJustificationDocument] bit NULL DEFAULT 0,
    [showInVacations] bit NULL DEFAULT 0,
    [adjustFixedPeriod] bit NULL DEFAULT 0,
    [separateFixedPeriod] bit NULL DEFAULT 0,
    [needContingent] int NULL DEFAULT 0,
    [minDuration] int NULL DEFAULT 0,
    [maxDuration] int NULL DEFAULT 0,
    [minDurationMinutes] int NULL DEFAULT 0,
    [maxDurationMinutes] int NULL DEFAULT 0,
    [allSuperiorLevels] bit NULL DEFAULT 0,
    [customApprovalLevels] nvarchar(255) NULL,
    [numberOfApprovalsRequired] int NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Reasons] PRIMARY KEY ([idReasons])
)
GO
INSERT INTO [Reasons] ([idReasons], [code], [name]) VALUES ('64696ecc-4ffd-4e76-b646-67b947444cbb', 'FI', 'Unjustified absence')
INSERT INTO [Reasons] ([idReasons], [code], [name]) VALUES ('64696ecc-4ffd-4e76-b646-67b947444cbc', 'FJ', 'Justified absence')
INSERT INTO [Reasons] ([idReasons], [code], [name]) VALUES ('64696ecc-4ffd-4e76-b646-67b947444cbd', 'AFI', 'Unjustified absence adjustment')
INSERT INTO [Reasons] ([idReasons], [code], [name]) VALUES ('64696ecc-4ffd-4e76-b646-67b947444cbe', 'AFJ', 'Justified absence adjustment')
INSERT INTO [Reasons] ([idReasons], [code], [name]) VALUES ('de0032ab-357b-42e9-9188-d61592dbe2c5', 'IHT', 'Working time irregularity')
GO

CREATE TABLE [ReasonsContingent] (
    [idReasonsContingent] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idReasons] uniqueidentifier NULL,
    [idContingent] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ReasonsContingent] PRIMARY KEY ([idReasonsContingent])
)
GO

CREATE TABLE [RfidCards] (
    [idRfidCards] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [number] nvarchar(50) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_RfidCards] PRIMARY KEY ([idRfidCards])
)
GO

CREATE TABLE [RH_EmployeeMonthSalary] (
    [idRH_EmployeeMonthSalary] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_RH_EmployeeMonthSalary] PRIMARY KEY ([idRH_EmployeeMonthSalary])
)
GO

CREATE TABLE [RH_EmployeePayroll] (
    [idRH_EmployeePayroll] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_RH_EmployeePayroll] PRIMARY KEY ([idRH_EmployeePayroll])
)
GO

CREATE TABLE [RH_EmployeeSalary] (
    [idRH_EmployeeSalary] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_RH_EmployeeSalary] PRIMARY KEY ([idRH_EmployeeSalary])
)
GO

CREATE TABLE [RH_EmployeeTemplate] (
    [idRH_EmployeeTemplate] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_RH_EmployeeTemplate] PRIMARY KEY ([idRH_EmployeeTemplate])
)
GO

CREATE TABLE [Roles] (
    [idRoles] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [onlyIsData] int NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Roles] PRIMARY KEY ([idRoles])
)
GO
INSERT INTO [Roles] ([idRoles], [name], [onlyIsData]) VALUES ('d6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d', 'Administrator', 0)
GO

CREATE TABLE [RolesFunctions] (
    [idRolesFunctions] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idRoles] uniqueidentifier NULL,
    [idFunctions] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_RolesFunctions] PRIMARY KEY ([idRolesFunctions])
)
GO
INSERT INTO [RolesFunctions] ([idRolesFunctions], [idRoles], [idFunctions]) VALUES ('0b9c3a52-6f0e-4c1e-9d56-2f7f3b1a8e01', 'd6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d', '6ed1555a-481d-41e7-aee1-a5eea3c4b190')
GO

CREATE TABLE [SalaryType] (
    [idSalaryType] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_SalaryType] PRIMARY KEY ([idSalaryType])
)
GO

CREATE TABLE [Scale] (
    [idScale] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [id_scalesServices] uniqueidentifier NULL,
    [idSchedules] uniqueidentifier NULL,
    [date] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Scale] PRIMARY KEY ([idScale])
)
GO

CREATE TABLE [ScalesRules] (
    [idScalesRules] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ScalesRules] PRIMARY KEY ([idScalesRules])
)
GO

CREATE TABLE [ScalesServices] (
    [id_ScalesServices] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [id_Father] uniqueidentifier NULL,
    [name] nvarchar(255) NULL,
    [unitary] int NULL,
    [description] nvarchar(max) NULL,
    [minEmpQuant] int NULL,
    [maxEmpQuant] int NULL,
    [switchTimeLimit] int NULL,
    [preferenceTimeLimit] int NULL,
    [code] nvarchar(50) NULL,
    [abbreviation] nvarchar(50) NULL,
    [xmlRules] nvarchar(max) NULL,
    [idDepartment] uniqueidentifier NULL,
    [otherText] nvarchar(max) NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [clientName] nvarchar(255) NULL,
    [clientPhone] nvarchar(50) NULL,
    [clientMail] nvarchar(255) NULL,
    [servicePeriod] int NULL,
    [servType] nvarchar(255) NULL,
    [financeData] nvarchar(max) NULL,
    [contactPerson] nvarchar(255) NULL,
    [inspPeriod] nvarchar(255) NULL,
    [serviceLocal] nvarchar(255) NULL,
    [serviceResp] nvarchar(255) NULL,
    [characterizationPhysicalSpace] nvarchar(max) NULL,
    [deliverReport] nvarchar(255) NULL,
    [reportFrequency] nvarchar(255) NULL,
    [numberOfHoursPerWorkingDay] int NULL,
    [observations] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ScalesServices] PRIMARY KEY ([id_ScalesServices])
)
GO

CREATE TABLE [ScalesServicesRules] (
    [idScalesServicesRules] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idScalesServices] uniqueidentifier NULL,
    [idScalesRules] uniqueidentifier NULL,
    [restrictions] nvarchar(max) NULL,
    [textColor] nvarchar(50) NULL,
    [backColor] nvarchar(50) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ScalesServicesRules] PRIMARY KEY ([idScalesServicesRules])
)
GO

CREATE TABLE [ScalesServicesSchedules] (
    [idScalesServicesSchedules] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [id_ScalesServices] uniqueidentifier NULL,
    [idSchedules] uniqueidentifier NULL,
    [seg] bit NULL DEFAULT 0,
    [ter] bit NULL DEFAULT 0,
    [qua] bit NULL DEFAULT 0,
    [qui] bit NULL DEFAULT 0,
    [sex] bit NULL DEFAULT 0,
    [sab] bit NULL DEFAULT 0,
    [dom] bit NULL DEFAULT 0,
    [fer] bit NULL DEFAULT 0,
    [vFer] bit NULL DEFAULT 0,
    [aFer] bit NULL DEFAULT 0,
    [numberOfEmpl] int NULL,
    [numberOfHoursCompensation] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ScalesServicesSchedules] PRIMARY KEY ([idScalesServicesSchedules])
)
GO

CREATE TABLE [ScalesServicesSkills] (
    [idScalesServicesSkills] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [id_ScalesServices] uniqueidentifier NULL,
    [idSkill] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ScalesServicesSkills] PRIMARY KEY ([idScalesServicesSkills])
)
GO

CREATE TABLE [ScalesServicesWarnings] (
    [idScalesServicesWarnings] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [id_ScalesServices] uniqueidentifier NULL,
    [idWarnings] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_ScalesServicesWarnings] PRIMARY KEY ([idScalesServicesWarnings])
)
GO

CREATE TABLE [Schedules] (
    [idSchedules] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [abbreviation] nvarchar(50) NULL,
    [color] nvarchar(50) NULL,
    [textColor] nvarchar(50) NULL,
    [entryHour] datetime NULL,
    [exitHour] datetime NULL,
    [startEntryHour] datetime NULL,
    [stopEntryHour] datetime NULL,
    [startExitHour] datetime NULL,
    [stopExitHour] datetime NULL,
    [minWorkHours] datetime NULL,
    [isento] bit NULL DEFAULT 0,
    [scaleSchedule] bit NULL DEFAULT 0,
    [minEmpQuant] int NULL,
    [maxEmpQuant] int NULL,
    [hourToChangeDay] datetime NULL,
    [startPreviousDay] bit NULL DEFAULT 0,
    [ignoreBreakHours] int NULL DEFAULT 0,
    [weekSchedule] bit NULL DEFAULT 0,
    [minWeekWorkHours] datetime NULL,
    [isentoBreakTime] datetime NULL,
    [fixed1] bit NULL DEFAULT 0,
    [fixedStart1] datetime NULL,
    [fixedStop1] datetime NULL,
    [fixed2] bit NULL DEFAULT 0,
    [fixedStart2] datetime NULL,
    [fixedStop2] datetime NULL,
    [code] nvarchar(50) NULL,
    [notDiscountBreakIfWorkLessThan] datetime NULL,
    [availableToAllDepartments] bit NULL DEFAULT 0,
    [enabled] bit NULL DEFAULT 1,
    [weeklyComplementaryBreak] bit NULL DEFAULT 0,
    [weeklyRequiredBreak] bit NULL DEFAULT 0,
    [toleranceWeekIsento] datetime NULL,
    [monthIsento] bit NULL DEFAULT 0,
    [minMonthWorkHours] datetime NULL,
    [toleranceMonthIsento] datetime NULL,
    [countAsNightHours] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Schedules] PRIMARY KEY ([idSchedules])
)
GO

CREATE TABLE [SchedulesBreaks] (
    [idSchedulesBreaks] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idSchedules] uniqueidentifier NULL,
    [entryHour] datetime NULL,
    [exitHour] datetime NULL,
    [duration] datetime NULL,
    [startEntryHour] datetime NULL,
    [stopEntryHour] datetime NULL,
    [startExitHour] datetime NULL,
    [stopExitHour] datetime NULL,
    [countToRemoveLunchHour] bit NULL DEFAULT 0,
    [proccessTimeAndMovs] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_SchedulesBreaks] PRIMARY KEY ([idSchedulesBreaks])
)
GO

CREATE TABLE [SchedulesChanges] (
    [idSchedulesChanges] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [idScheduleBefore] uniqueidentifier NULL,
    [idScheduleAfter] uniqueidentifier NULL,
    [day] int NULL,
    [month] int NULL,
    [year] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_SchedulesChanges] PRIMARY KEY ([idSchedulesChanges])
)
GO

CREATE TABLE [SchoolSchedules] (
    [idSchoolSchedules] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [startTime] datetime NULL,
    [endTime] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_SchoolSchedules] PRIMARY KEY ([idSchoolSchedules])
)
GO

CREATE TABLE [SchoolSchedulesScales] (
    [idSchoolSchedulesScales] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [name] nvarchar(255) NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [mondaySchoolSchedules] nvarchar(max) NULL,
    [tuesdaySchoolSchedules] nvarchar(max) NULL,
    [wednesdaySchoolSchedules] nvarchar(max) NULL,
    [thursdaySchoolSchedules] nvarchar(max) NULL,
    [fridaySchoolSchedules] nvarchar(max) NULL,
    [saturdaySchoolSchedules] nvarchar(max) NULL,
    [sundaySchoolSchedules] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_SchoolSchedulesScales] PRIMARY KEY ([idSchoolSchedulesScales])
)
GO

CREATE TABLE [Skill] (
    [idSkill] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Skill] PRIMARY KEY ([idSkill])
)
GO

CREATE TABLE [SkillsWarnings] (
    [idSkillsWarnings] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idWarnings] uniqueidentifier NULL,
    [idSkills] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_SkillsWarnings] PRIMARY KEY ([idSkillsWarnings])
)
GO

CREATE TABLE [Statistics] (
    [idStatistics] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [date] datetime NULL,
    [employeesIN] nvarchar(max) NULL,
    [employeesLATE] nvarchar(max) NULL,
    [employeesLATEOUT] nvarchar(max) NULL,
    [employeesONBREAK] nvarchar(max) NULL,
    [employeesFAULTS] nvarchar(max) NULL,
    [employeesVACANCIES] nvarchar(max) NULL,
    [employeesABCENSES] nvarchar(max) NULL,
    [employeesEXTRAHOURS] nvarchar(max) NULL,
    [connectedDevices] nvarchar(max) NULL,
    [employeesOthers] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Statistics] PRIMARY KEY ([idStatistics])
)
GO

CREATE TABLE [SystemAudit] (
    [idSystemAudit] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idUsers] uniqueidentifier NULL,
    [idSystemAuditType] uniqueidentifier NULL,
    [date] datetime NULL,
    [descriptionPT] nvarchar(max) NULL,
    [descriptionEN] nvarchar(max) NULL,
    [descriptionFR] nvarchar(max) NULL,
    [descriptionES] nvarchar(max) NULL,
    [app] nvarchar(50) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_SystemAudit] PRIMARY KEY ([idSystemAudit])
)
GO

CREATE TABLE [SystemAuditType] (
    [idSystemAuditType] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [resources] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_SystemAuditType] PRIMARY KEY ([idSystemAuditType])
)
GO
CREATE TABLE [TaskManagement] (
    [idTaskManagement] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [code] nvarchar(50) NULL,
    [name] nvarchar(255) NULL,
    [barcodeNumber] nvarchar(50) NULL,
    [idCostCenter] uniqueidentifier NULL,
    [taskManagementIndexType] int NULL DEFAULT 0,
    [taskManagementIndexValue] decimal(18,2) NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TaskManagement] PRIMARY KEY ([idTaskManagement])
)
GO

CREATE TABLE [TaskManagementEmployeesOrMachinesMovements] (
    [idTaskManagementEmployeesOrMachinesMovements] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idTaskManagement] uniqueidentifier NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TaskManagementEmployeesOrMachinesMovements] PRIMARY KEY ([idTaskManagementEmployeesOrMachinesMovements])
)
GO

CREATE TABLE [TaskManagementMoviments] (
    [idTaskManagementMoviments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [cardNumber] nvarchar(50) NULL,
    [taskNumber] nvarchar(50) NULL,
    [date] datetime NULL,
    [ip] nvarchar(50) NULL,
    [status] int NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TaskManagementMoviments] PRIMARY KEY ([idTaskManagementMoviments])
)
GO

CREATE TABLE [TaskManagementProduction] (
    [idTaskManagementProduction] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [date] datetime NULL,
    [average] decimal(18,2) NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TaskManagementProduction] PRIMARY KEY ([idTaskManagementProduction])
)
GO

CREATE TABLE [TeleworkPictures] (
    [idTeleworkPictures] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idMoviments] uniqueidentifier NULL,
    [date] datetime NULL,
    [imageName] nvarchar(255) NULL,
    [imageBytes] varbinary(max) NULL,
    [type] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TeleworkPictures] PRIMARY KEY ([idTeleworkPictures])
)
GO

CREATE TABLE [TemperatureRecord] (
    [idTemperatureRecord] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idDevices] uniqueidentifier NULL,
    [temperature] decimal(5,2) NULL,
    [abnormal] int NULL DEFAULT 0,
    [date] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TemperatureRecord] PRIMARY KEY ([idTemperatureRecord])
)
GO

CREATE TABLE [TimeZonesEmployeesSchedules] (
    [idTimeZonesEmployeesSchedules] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [idDevices] uniqueidentifier NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TimeZonesEmployeesSchedules] PRIMARY KEY ([idTimeZonesEmployeesSchedules])
)
GO

CREATE TABLE [TimeZonesGroupsSchedules] (
    [idTimeZonesGroupsSchedules] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idGroups] uniqueidentifier NULL,
    [idDevices] uniqueidentifier NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TimeZonesGroupsSchedules] PRIMARY KEY ([idTimeZonesGroupsSchedules])
)
GO

CREATE TABLE [TimeZonesVisitorsSchedules] (
    [idTimeZonesVisitorsSchedules] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idVisitors] uniqueidentifier NULL,
    [idDevices] uniqueidentifier NULL,
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TimeZonesVisitorsSchedules] PRIMARY KEY ([idTimeZonesVisitorsSchedules])
)
GO

CREATE TABLE [TrackingRequests] (
    [idTrackingRequests] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [type] nvarchar(50) NULL,
    [idGeneral] nvarchar(max) NULL,
    [date] datetime NULL,
    [approved] bit NULL DEFAULT 0,
    [dateApprovedRejected] datetime NULL,
    [deleted] bit NULL DEFAULT 0,
    [dateDeleted] datetime NULL,
    [idEmployeesRequest] uniqueidentifier NULL,
    [idEmployeesApprovedRejected] nvarchar(max) NULL,
    [idEmployeesDeleted] nvarchar(max) NULL,
    [idEmployeesWhoMadeTheRequest] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TrackingRequests] PRIMARY KEY ([idTrackingRequests])
)
GO

CREATE TABLE [Training] (
    [idTraining] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [dateTraining] datetime NULL,
    [description] nvarchar(max) NULL,
    [idEmployee] uniqueidentifier NULL,
    [numberOfHours] int NULL,
    [presence] bit NULL DEFAULT 0,
    [efficiency] bit NULL DEFAULT 0,
    [area] nvarchar(255) NULL,
    [initiative] nvarchar(255) NULL,
    [schedule] nvarchar(255) NULL,
    [entity] nvarchar(255) NULL,
    [certified] nvarchar(255) NULL,
    [theme] nvarchar(255) NULL,
    [entityName] nvarchar(255) NULL,
    [valueTraining] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Training] PRIMARY KEY ([idTraining])
)
GO

CREATE TABLE [TypeExtraHours] (
    [idTypeExtraHours] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [code] nvarchar(50) NULL,
    [name] nvarchar(255) NULL,
    [factor] decimal(18,2) NULL,
    [numberHours] int NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TypeExtraHours] PRIMARY KEY ([idTypeExtraHours])
)
GO
INSERT INTO [TypeExtraHours] ([idTypeExtraHours], [code], [name], [factor]) VALUES ('20bc091b-dfce-43d9-b09d-d45a989ff210', 'N', 'Night work', 1)
INSERT INTO [TypeExtraHours] ([idTypeExtraHours], [code], [name], [factor]) VALUES ('20bc091b-dfce-43d9-b09d-d45a989ff214', 'H', 'Holiday work', 1)
GO

CREATE TABLE [TypeExtraHoursByCountry] (
    [idTypeExtraHoursByCountry] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idTypeExtraHours] uniqueidentifier NULL,
    [idCountry] uniqueidentifier NULL,
    [factor] decimal(18,2) NULL,
    [numberHours] int NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_TypeExtraHoursByCountry] PRIMARY KEY ([idTypeExtraHoursByCountry])
)
GO

CREATE TABLE [Users] (
    [idUsers] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployees] uniqueidentifier NULL,
    [name] nvarchar(255) NULL,
    [username] nvarchar(255) NULL,
    [idRoles] uniqueidentifier NULL,
    [allSectorsAvailable] bit NULL DEFAULT 0,
    [notAppearOnSectorsAddMovements] bit NULL DEFAULT 0,
    [showAllSectorOnSectorsAddMovements] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Users] PRIMARY KEY ([idUsers])
)
GO
INSERT INTO [Users] ([idUsers], [username], [idRoles]) VALUES ('4a4ba34f-3395-4544-843c-db227dd9c1fb', 'system', 'd6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d')
GO

CREATE TABLE [UsersDepartments] (
    [idUsersDepartments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idUsers] uniqueidentifier NULL,
    [idDepartment] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_UsersDepartments] PRIMARY KEY ([idUsersDepartments])
)
GO

CREATE TABLE [UsersInDevice] (
    [Id_UsersInDevice] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [Id_Device] uniqueidentifier NULL,
    [Id_Employees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_UsersInDevice] PRIMARY KEY ([Id_UsersInDevice])
)
GO

CREATE TABLE [Vacations] (
    [idVacations] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [startDate] datetime NULL,
    [endDate] datetime NULL,
    [observations] nvarchar(max) NULL,
    [approved] bit NULL DEFAULT 0,
    [approvedByAdmin] bit NULL DEFAULT 0,
    [approvedBySuperior] bit NULL DEFAULT 0,
    [numberDays] decimal(18,2) NULL,
    [typeVacation] nvarchar(50) NULL,
    [old] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Vacations] PRIMARY KEY ([idVacations])
)
GO

CREATE TABLE [VacationsConfiguration] (
    [idVacationsConfiguration] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [firstYear] int NULL DEFAULT 0,
    [lastYear] int NULL DEFAULT 0,
    [numberDaysToAdd] int NULL DEFAULT 0,
    [twoDayForEachMonthOfWork] bit NULL DEFAULT 0,
    [oneDayForEachMonthOfWork] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_VacationsConfiguration] PRIMARY KEY ([idVacationsConfiguration])
)
GO

CREATE TABLE [VacationsResume] (
    [idVacationsResume] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [year] int NULL,
    [total] decimal(18,2) NULL,
    [used] decimal(18,2) NULL,
    [older] decimal(18,2) NULL,
    [manualyClassified] bit NULL DEFAULT 0,
    [olderApproved] bit NULL DEFAULT 0,
    [code] nvarchar(50) NULL,
    [notes] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_VacationsResume] PRIMARY KEY ([idVacationsResume])
)
GO

CREATE TABLE [Visitors] (
    [idVisitors] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [number] int NULL,
    [name] nvarchar(255) NULL,
    [company] nvarchar(max) NULL,
    [observations] nvarchar(max) NULL,
    [idDocuments] uniqueidentifier NULL,
    [docNumber] nvarchar(max) NULL,
    [password] nvarchar(255) NULL,
    [template] nvarchar(max) NULL,
    [allowAcess] bit NULL DEFAULT 0,
    [idUsers] uniqueidentifier NULL,
    [active] bit NULL DEFAULT 0,
    [gender] int NULL DEFAULT 0,
    [idCardProfile] uniqueidentifier NULL,
    [master] int NULL DEFAULT 0,
    [dateBirth] nvarchar(max) NULL,
    [profession] nvarchar(max) NULL,
    [address] nvarchar(max) NULL,
    [fiscalNumber] nvarchar(max) NULL,
    [maritalStatus] nvarchar(max) NULL,
    [phone] nvarchar(max) NULL,
    [cellphone] nvarchar(max) NULL,
    [email] nvarchar(max) NULL,
    [protocol] nvarchar(max) NULL,
    [package] nvarchar(max) NULL,
    [family] nvarchar(max) NULL,
    [dateRegistration] nvarchar(max) NULL,
    [healthObservations] nvarchar(max) NULL,
    [emergencyName] nvarchar(max) NULL,
    [emergencyPhone] nvarchar(max) NULL,
    [weight] nvarchar(max) NULL,
    [goals] nvarchar(max) NULL,
    [preferences] nvarchar(max) NULL,
    [personalTrainerName] nvarchar(max) NULL,
    [personalTrainerSchedule] nvarchar(max) NULL,
    [lastPayment] nvarchar(max) NULL,
    [annuity] nvarchar(max) NULL,
    [monthlyPayment] nvarchar(max) NULL,
    [allowNegativeBalance] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Visitors] PRIMARY KEY ([idVisitors])
)
GO

CREATE TABLE [VisitorsAlerts] (
    [idVisitorsAlerts] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idVisitors] uniqueidentifier NULL,
    [idAlerts] uniqueidentifier NULL,
    [lastProcess] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_VisitorsAlerts] PRIMARY KEY ([idVisitorsAlerts])
)
GO

CREATE TABLE [VisitorsInDevice] (
    [idVisitorsInDevice] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idVisitors] uniqueidentifier NULL,
    [idDevices] uniqueidentifier NULL,
    [doorsInBio] nvarchar(255) NULL,
    [privilege] int NULL DEFAULT 0,
    [hasPassword] bit NULL DEFAULT 0,
    [hasCard] bit NULL DEFAULT 0,
    [hasFingerPrint] bit NULL DEFAULT 0,
    [hasFace] bit NULL DEFAULT 0,
    [hasPalm] bit NULL DEFAULT 0,
    [enable] bit NULL DEFAULT 0,
    [number] int NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_VisitorsInDevice] PRIMARY KEY ([idVisitorsInDevice])
)
GO

CREATE TABLE [VisitorsMoviments] (
    [idVisitorsMoviments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idVisitors] uniqueidentifier NULL,
    [device] uniqueidentifier NULL,
    [date] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_VisitorsMoviments] PRIMARY KEY ([idVisitorsMoviments])
)
GO

CREATE TABLE [VisitorsNotification] (
    [idVisitorsNotification] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idVisitors] uniqueidentifier NULL,
    [idEmployees] uniqueidentifier NULL,
    [notify] bit NULL DEFAULT 0,
    [dateNotify] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_VisitorsNotification] PRIMARY KEY ([idVisitorsNotification])
)
GO

CREATE TABLE [Warnings] (
    [idWarnings] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [title] nvarchar(255) NULL,
    [description] nvarchar(max) NULL,
    [publishDate] datetime NULL,
    [entryDate] datetime NULL,
    [idEmployees] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Warnings] PRIMARY KEY ([idWarnings])
)
GO

CREATE TABLE [WarningsDepartments] (
    [idWarningsDepartments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idWarnings] uniqueidentifier NULL,
    [idDepartment] uniqueidentifier NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_WarningsDepartments] PRIMARY KEY ([idWarningsDepartments])
)
GO

CREATE TABLE [WarningsDocuments] (
    [idWarningsDocuments] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idWarnings] uniqueidentifier NULL,
    [documentName] nvarchar(255) NULL,
    [documentBytes] varbinary(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_WarningsDocuments] PRIMARY KEY ([idWarningsDocuments])
)
GO

CREATE TABLE [WarningsDocumentsEmployees] (
    [id] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idWarningsDocuments] uniqueidentifier NULL,
    [idEmployees] uniqueidentifier NULL,
    [download] bit NULL DEFAULT 0,
    [readed] bit NULL DEFAULT 0,
    [dateDownload] datetime NULL,
    [dateReaded] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_WarningsDocumentsEmployees] PRIMARY KEY ([id])
)
GO

CREATE TABLE [WorkInformation] (
    [idWorkInformation] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_WorkInformation] PRIMARY KEY ([idWorkInformation])
)
GO

CREATE TABLE [WorkResume] (
    [idWorkResume] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idEmployee] uniqueidentifier NULL,
    [idWorkInformation] uniqueidentifier NULL,
    [date] datetime NULL,
    [day] int NULL,
    [month] int NULL,
    [year] int NULL,
    [absenceHours] int NULL,
    [absenceMinutes] int NULL,
    [breakHours] datetime NULL,
    [expectedBreakHours] datetime NULL,
    [removeBreakHour] bit NULL DEFAULT 0,
    [closed] bit NULL DEFAULT 0,
    [closedToEmployees] bit NULL DEFAULT 0,
    [compensatoryBreakSeconds] int NULL DEFAULT 0,
    [idSchedule] uniqueidentifier NULL,
    [isOnAbsences] bit NULL DEFAULT 0,
    [isOnVacancies] bit NULL DEFAULT 0,
    [changedSchedule] bit NULL DEFAULT 0,
    [isento] bit NULL DEFAULT 0,
    [expectedWorkHours] datetime NULL,
    [efectiveWorkHours] datetime NULL,
    [extraHours] datetime NULL,
    [comments] nvarchar(max) NULL,
    [late] bit NULL DEFAULT 0,
    [fault] bit NULL DEFAULT 0,
    [lateTime] datetime NULL,
    [existExceptions] bit NULL DEFAULT 0,
    [extraHoursAproved] bit NULL DEFAULT 0,
    [fundament] nvarchar(max) NULL,
    [validationObs] nvarchar(max) NULL,
    [totalEfectiveWorkHours] datetime NULL,
    [dinner] datetime NULL,
    [morningEntry] datetime NULL,
    [breakStart] datetime NULL,
    [breakEnd] datetime NULL,
    [eveningExit] datetime NULL,
    [fixedMovStart1] datetime NULL,
    [fixedMovStop1] datetime NULL,
    [fixedMovStart2] datetime NULL,
    [fixedMovStop2] datetime NULL,
    [freeMovStart2] datetime NULL,
    [freeMovStop2] datetime NULL,
    [afterStart] datetime NULL,
    [afterRestStart] datetime NULL,
    [afterEnd] datetime NULL,
    [freeWorkTime] datetime NULL,
    [beforeStart] datetime NULL,
    [beforeEnd] datetime NULL,
    [calculateCompensatoryEnd] datetime NULL,
    [compensatoryRestStart] datetime NULL,
    [holidayRestEnd] datetime NULL,
    [holidayRestStart] datetime NULL,
    [compensatoryRestEndTmp] datetime NULL,
    [compensatoryRestEnd] datetime NULL,
    [compensatoryRestEndToShow] datetime NULL,
    [mealCorrect] int NULL DEFAULT 0,
    [showExtraHoursHourPackage] bit NULL DEFAULT 0,
    [exceptions] bit NULL DEFAULT 0,
    [extraHoursStr] nvarchar(50) NULL,
    [extraHoursToDisplay] datetime NULL,
    [textColor] nvarchar(50) NULL,
    [backColor] nvarchar(50) NULL,
    [absenceInfo] nvarchar(max) NULL,
    [absenceCompleteInfo] nvarchar(max) NULL,
    [absenceInfoAbbreviation] nvarchar(max) NULL,
    [absenceInfoWithHours] nvarchar(max) NULL,
    [startOfDay] datetime NULL,
    [endOfDay] datetime NULL,
    [extraNight] datetime NULL,
    [extraHoursManual] bit NULL DEFAULT 0,
    [extraHoursManualValue] datetime NULL,
    [movimentsToAprove] bit NULL DEFAULT 0,
    [absencesToAprove] bit NULL DEFAULT 0,
    [vacationsToAprove] bit NULL DEFAULT 0,
    [hourspackagesToAprove] bit NULL DEFAULT 0,
    [isHoliday] bit NULL,
    [driveHour] bit NULL DEFAULT 0,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_WorkResume] PRIMARY KEY ([idWorkResume])
)
GO

CREATE TABLE [WorkResumeExtraHours] (
    [idWorkResumeExtraHours] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [idWorkResume] uniqueidentifier NULL,
    [extraHours] datetime NULL,
    [extraStart] datetime NULL,
    [extraEnd] datetime NULL,
    [extraHoursApproved] bit NULL DEFAULT 0,
    [compensation] bit NULL DEFAULT 0,
    [fundament] nvarchar(max) NULL,
    [validationObs] nvarchar(max) NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_WorkResumeExtraHours] PRIMARY KEY ([idWorkResumeExtraHours])
)
GO

CREATE TABLE [Zones] (
    [idZones] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [name] nvarchar(255) NULL,
    [startHour] datetime NULL,
    [endHour] datetime NULL,
    [createdAt] datetime NULL,
    [updatedAt] datetime NULL,
    [deletedAt] datetime NULL,
    CONSTRAINT [PK_Zones] PRIMARY KEY ([idZones])
)
GO
