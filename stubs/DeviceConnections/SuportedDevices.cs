// Stand-in for the clocks' SuportedDevices factories (the makers' SDKs can't be had here): each makes a
// DeviceConnection of its maker's type; the settings the SDKs would use (ports, passwords, time zones) are not needed by it.
namespace DeviceConnections
{
    /// <summary>
    /// Each factory builds a new DeviceConnection of one fixed device type from its id, name,
    /// time-device and delete-after-import arguments, together with its address, enable and isAdms
    /// arguments where it takes them; without them it uses "" for the address (so the clock's files
    /// are named by its id), true for enable and false for isAdms, and it ignores every other
    /// argument.
    /// </summary>
    public static class SuportedDevices
    {
        public static DeviceConnection ZkRfidDevice(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, object connection, string serialNumber, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZK, idDevices, name, ipAddress, enable, isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        public static DeviceConnection ZkBioDevice(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, object connection, string serialNumber, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZK, idDevices, name, ipAddress, enable, isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        public static DeviceConnection ZkIClockDevice(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, object connection, string serialNumber, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKNew, idDevices, name, ipAddress, enable, isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        public static DeviceConnection ZkIClockWorkCodeDevice(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, object connection, string serialNumber, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKNewWorkCode, idDevices, name, ipAddress, enable, isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        public static DeviceConnection ZkNewDevice(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, object connection, string serialNumber, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKNew, idDevices, name, ipAddress, enable, isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        public static DeviceConnection ZKiFaceConnector(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, object connection, string serialNumber, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKiFaceConnector, idDevices, name, ipAddress, enable, isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        public static DeviceConnection ZkUniversalConnector(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, object connection, string serialNumber, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKUniversalConnector, idDevices, name, ipAddress, enable, isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        public static DeviceConnection ZkUSBBioDevice(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.USBACE, idDevices, name, ipAddress, enable, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection ZkUSB_v10_Connector(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKUSB_v10, idDevices, name, ipAddress, enable, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection FKT58TConnector(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Synel, idDevices, name, ipAddress, enable, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection AnvizConnector(string idDevices, string name, string location, int password, string ipAddress, string ipServer, int portNumber, int serialNumber, int timerInterval, int anvizMode, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Anviz, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection AnvizConnectorT50(string idDevices, string name, string location, int password, string ipAddress, string ipServer, int portNumber, int number, int timerInterval, int anvizMode, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Anviz, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection SupremaConnector(string idDevices, string name, string location, uint serialNumber, string ipAddress, int port, int timerInterval, int supremaMode, SupremaServer.SupremaServer server, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.USBArFaceSupremaTCP, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection SupremaBioLiteConnector(string idDevices, string name, string location, uint serialNumber, string ipAddress, int port, int timerInterval, int supremaMode, SupremaServer.SupremaServer server, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Suprema, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection SupremaXpassConnector(string idDevices, string name, string location, uint serialNumber, string ipAddress, int port, int timerInterval, int supremaMode, SupremaServer.SupremaServer server, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Suprema, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection SupremaBiostation2Connector(string idDevices, string name, string location, uint serialNumber, string ipAddress, int port, int timerInterval, int supremaMode, SupremaServer.SupremaServer server, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Suprema, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection SupremaFaceStationConnector(string idDevices, string name, string location, uint serialNumber, string ipAddress, int port, int timerInterval, int supremaMode, SupremaServer.SupremaServer server, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Suprema, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection SupremaBioEntryConnector(string idDevices, string name, string location, uint serialNumber, string ipAddress, int port, int timerInterval, int supremaMode, SupremaServer.SupremaServer server, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Suprema, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection SupremaFirmware2Connector(string idDevices, string name, string location, uint serialNumber, string ipAddress, int port, int timerInterval, int supremaMode, SupremaServer.SupremaServer server, bool firmware2, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Suprema, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection SupremaUSBConnector(string idDevices, string name, string location, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.USBArFace, idDevices, name, "", true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection PCConnector(string idDevices, string name, string location, string ipAddress, string code, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.PC, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection MobileConnector(string idDevices, string name, string location, string ipAddress, string code, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.Mobile, idDevices, name, ipAddress, true, isTimeDevice, false, deleteMovimentsAfterImport);
        }

        public static DeviceConnection ZKInBioConnector(string idDevices, string name, string location, int password, string ipAddress, int port, bool enable, int number, string doorName, bool useDoorName, bool isTimeDevice, bool isAccessDevice, bool isAdms, object connection, bool deleteMovimentsAfterImport, int doors, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKInBio, idDevices, name, ipAddress, enable, isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        public static DeviceConnection KMTronicConector(string idDevices, string name, string location, string ipAddress, int port, bool enable, string login, string password, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.KMTronic, idDevices, name, ipAddress, enable, isTimeDevice, false, deleteMovimentsAfterImport);
        }
    }
}
