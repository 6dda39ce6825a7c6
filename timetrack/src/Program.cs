/*
 * Builds the in-memory list of device connections from the device configuration table. It also
 * runs a periodic service pass that plays scheduled alarms on devices, starts due scheduled
 * services on their own threads, and supervises one background worker that runs a fixed sequence
 * of check routines. ProcessService is the entry point for each pass: it reloads parameters when
 * the date changes, then handles alarms, then services, then the worker. Alarms call LoadDevices
 * to refresh Logic.Parameters.AllDevices before opening relays on the matching devices. The worker
 * and ProcessService share m_shutdownEvent and threadStarted: an unsignalled event means a worker
 * is still running, and a signalled one lets the next pass start a new worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Threading;
using DeviceConnections;
using time.track.logic;
using time.track.utils;
using Shared = time.track.utils.Shared;

namespace time.track
{
    partial class timetrackService
    {
        /// <summary>
        /// Rebuilds Logic.Parameters.AllDevices from the Devices table, creating one connection
        /// object per row whose type key matches a known branch. Each row runs inside its own try,
        /// so a row with a missing or unconvertible required column, or a factory that throws, is
        /// logged and skipped while the remaining rows still load. Rows with an ignored or unknown
        /// type key add nothing to the list.
        /// </summary>
        public void LoadDevices()
        {
            DataTable tb = Logic.Parameters.AllAuxTab.Devices;

            // The old list is cleared before it is replaced, so any code still holding a reference
            // to the previous ArrayList sees it empty rather than keeping stale connections.
            if (Logic.Parameters.AllDevices != null)
                Logic.Parameters.AllDevices.Clear();

            Logic.Parameters.AllDevices = new ArrayList();

            // Records, for this call only, whether InitSDK has already run. The branches that test
            // this flag call InitSDK only for the first device they create, so a table with three
            // such devices initialises once. The next LoadDevices call starts again at false and
            // initialises again.
            bool supremaInit = false;
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                try
                {
                    DeviceConnection dev = null;
                    string idDevices = tb.Rows[i]["idDevices"].ToString();

                    // This id is skipped before any column is converted, so the other columns in
                    // its row never need to be valid.
                    if (idDevices == "1b427d1e-48e0-43b4-b960-30020af78eaa") //Central
                        continue;

                    // The columns from here down are converted with no local guard. A DBNull or
                    // non-numeric value makes Convert throw, and the outer catch drops the whole
                    // row, even when that row's device type never uses the column.
                    string name = tb.Rows[i]["name"].ToString();
                    bool ethernet = Convert.ToBoolean(tb.Rows[i]["ethernet"]);
                    int password = Convert.ToInt32(tb.Rows[i]["password"]);
                    string ipAddress = tb.Rows[i]["ipAddress"].ToString();
                    int port = Convert.ToInt32(tb.Rows[i]["port"]);
                    string type = tb.Rows[i]["type"].ToString();
                    int number = Convert.ToInt32(tb.Rows[i]["number"]);
                    bool enable = Convert.ToBoolean(tb.Rows[i]["enable"]);
                    string location = tb.Rows[i]["location"].ToString();
                    int gprsPort = Convert.ToInt32(tb.Rows[i]["gprsPort"]);
                    bool isGPRS = Convert.ToBoolean(tb.Rows[i]["isGPRS"]);
                    int timerInterval = Convert.ToInt32(tb.Rows[i]["timerInterval"]);
                    int portNumber = Convert.ToInt32(tb.Rows[i]["portNumber"]);
                    string serialNumber = tb.Rows[i]["serialNumber"].ToString();
                    string code = tb.Rows[i]["code"].ToString();
                    // timezone starts at 0 and keeps that value when deviceTimeZone cannot be
                    // converted. That failure is logged, unlike the silently defaulted columns
                    // below.
                    int timezone = 0;

                    int valueAddInSummerTime = Convert.ToInt32(tb.Rows[i]["valueAddInSummerTime"]);

                    string login = tb.Rows[i]["communicationLogin"].ToString();
                    string password_ = tb.Rows[i]["communicationPassword"].ToString();

                    try
                    {
                        timezone = Convert.ToInt32(tb.Rows[i]["deviceTimeZone"]);
                    }
                    catch (Exception timezoneEx)
                    {
                        Shared.Log.Error($"{(this.UseCloud ? this.ClientId : "")} LoadDevices: Error convert timezone to device ", timezoneEx);
                    }
                    // From here on, each optional column has its own try with an empty catch. A
                    // missing column or a DBNull leaves the default shown: 0 for the modes and
                    // counts, and false for most flags.
                    int anvizMode = 0;
                    try
                    {
                        anvizMode = Convert.ToInt32(tb.Rows[i]["anvizMode"]);
                    }
                    catch
                    {
                    }

                    int supremaMode = 0;
                    try
                    {
                        supremaMode = Convert.ToInt32(tb.Rows[i]["supremaMode"]);
                    }
                    catch
                    {
                    }
                    // The time and access roles default to true, so a row that lacks these columns
                    // yields a device used for both.
                    bool isTimeDevice = true;
                    try
                    {
                        isTimeDevice = Convert.ToBoolean(tb.Rows[i]["isTimeDevice"]);
                    }
                    catch { }

                    bool isAccessDevice = true;
                    try
                    {
                        isAccessDevice = Convert.ToBoolean(tb.Rows[i]["isAccessDevice"]);
                    }
                    catch { }

                    // This flag is read from the isAdms column, not from a column matching the
                    // variable name.
                    bool isZK_AntiPassback = false;
                    try
                    {
                        isZK_AntiPassback = Convert.ToBoolean(tb.Rows[i]["isAdms"]);
                    }
                    catch { }
                    bool deleteMovimentsAfterImport = false;
                    try
                    {
                        deleteMovimentsAfterImport = Convert.ToBoolean(tb.Rows[i]["deleteMovimentsAfterImport"]);
                    }
                    catch { }

                    bool isIntegrated = false;
                    try
                    {
                        isIntegrated = Convert.ToBoolean(tb.Rows[i]["isIntegrated"]);
                    }
                    catch { }

                    bool needCardConversion = false;
                    try
                    {
                        needCardConversion = Convert.ToBoolean(tb.Rows[i]["needCardConversion"]);
                    }
                    catch { }

                    bool needSentTwoCards = false;
                    try
                    {
                        needSentTwoCards = Convert.ToBoolean(tb.Rows[i]["needSentTwoCards"]);
                    }
                    catch { }

                    int numberToAddTwoCards = 0;
                    try
                    {
                        numberToAddTwoCards = Convert.ToInt32(tb.Rows[i]["numberToAddTwoCards"]);
                    }
                    catch { }

                    bool useGroups = false;
                    try
                    {
                        useGroups = Convert.ToBoolean(tb.Rows[i]["useGroups"]);
                    }
                    catch { }

                    int addHoursInDaylightSavings = 0;
                    try
                    {
                        addHoursInDaylightSavings = Convert.ToInt32(tb.Rows[i]["addHoursInDaylightSavings"]);
                    }
                    catch { }

                    // These two columns are required again: if either is missing or unconvertible,
                    // the row is skipped.
                    bool timeAndAccessMovementDefinedInDevice = Convert.ToBoolean(tb.Rows[i]["timeAndAccessMovementDefinedInDevice"]);
                    bool exclusiveTaskDevice = Convert.ToBoolean(tb.Rows[i]["exclusiveTaskDevice"]);

                    // The type column is compared to each key by exact, case-sensitive string
                    // equality, so a key that differs only in letter case falls through to the
                    // error log. Each branch calls a SuportedDevices factory with the row's
                    // values.
                    if (type == "2c15c7ac-8fbc-4f47-8f47-c18269bfcf03") //ZK RFid
                    {
                        dev = SuportedDevices.ZkRfidDevice(idDevices, name, location, password, ipAddress, port, enable, number,
                                                           isTimeDevice, isAccessDevice, isZK_AntiPassback, null, serialNumber,
                                                           deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                           needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                           timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        // Enable is assigned from the row after construction in every branch, so
                        // the connection's Enable property ends up equal to the enable column
                        // whatever the factory did with its own argument.
                        dev.Enable = enable;
                    }
                    else if (type == "bf77c7a5-301c-41d2-bd5f-1ffae2229e33") //ZK BIO
                    {
                        dev = SuportedDevices.ZkBioDevice(idDevices, name, location, password, ipAddress, port, enable, number,
                                                          isTimeDevice, isAccessDevice, isZK_AntiPassback, null, serialNumber,
                                                          deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                          needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                          timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "1425918c-d245-47c5-be23-9cae40e31862") //ZK Face ID
                    {
                        // This key uses the same factory and arguments as the branch above, so the
                        // two type keys produce identically built connections.
                        dev = SuportedDevices.ZkBioDevice(idDevices, name, location, password, ipAddress, port, enable, number,
                                                                 isTimeDevice, isAccessDevice, isZK_AntiPassback, null, serialNumber,
                                                                 deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                                 needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                                 timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "00df803b-453f-489a-a052-68c4a76d2991") //ZK IClock
                    {
                        dev = SuportedDevices.ZkIClockDevice(idDevices, name, location, password, ipAddress, port, enable, number,
                                                             isTimeDevice, isAccessDevice, isZK_AntiPassback, null, serialNumber,
                                                             deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                             needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                             timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "00df803b-453f-489a-a052-68c4a76d2992") //ZK IClock
                    {
                        // The argument list matches the previous branch, but a different factory
                        // is chosen by a key that differs only in its last character.
                        dev = SuportedDevices.ZkIClockWorkCodeDevice(idDevices, name, location, password, ipAddress, port, enable, number,
                                                            isTimeDevice, isAccessDevice, isZK_AntiPassback, null, serialNumber,
                                                            deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                            needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                            timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "6ad93fd3-90c9-4534-a679-41b10616f713") //ZK USB
                    {
                        // This factory receives no anti-passback flag, no null list argument and
                        // no serial number.
                        dev = SuportedDevices.ZkUSBBioDevice(idDevices, name, location, password, ipAddress, port, enable, number,
                                                             isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                             needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                             timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "f6af72fb-4bc6-4e94-a056-e1c89efebdfd") //An
                    {
                        // The serial number is converted to int here, so a non-numeric or
                        // out-of-range serial throws and the row is skipped. The server address
                        // comes from Logic.Parameters.IpServer instead of the row.
                        dev = SuportedDevices.AnvizConnector(idDevices, name, location, password, ipAddress, Logic.Parameters.IpServer, portNumber, Convert.ToInt32(serialNumber), timerInterval, anvizMode,
                                                             isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                             needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                             timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;

                        // The serial-to-device map is created only when null and is never cleared
                        // here, so its entries survive later LoadDevices calls. Because of the
                        // ContainsKey check, a repeated serial keeps the first device id recorded:
                        // two rows with serial "100" both map to whichever row loaded first.
                        if (Logic.Parameters.AnvizSerialRelations == null)
                            Logic.Parameters.AnvizSerialRelations = new Dictionary<string, string>();

                        if (!Logic.Parameters.AnvizSerialRelations.ContainsKey(serialNumber.ToString()))
                            Logic.Parameters.AnvizSerialRelations.Add(serialNumber.ToString(), idDevices);
                    }
                    else if (type == "60124f46-0695-47be-a207-6082c344fb71") //An
                    {
                        // Unlike the previous branch, this one passes the number column where that
                        // branch passed the serial, and it records nothing in the serial map.
                        dev = SuportedDevices.AnvizConnectorT50(idDevices, name, location, password, ipAddress, Logic.Parameters.IpServer,
                                                             portNumber, number, timerInterval, anvizMode,
                                                             isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated,
                                                             needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                             timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "b78dd4f5-d508-4f75-ab6d-3b21553ca296") //Suprema
                    {
                        // This connection is built from the id, name, location and flags only: no
                        // address, port or password is passed. This branch does not call InitSDK.
                        dev = SuportedDevices.SupremaUSBConnector(idDevices, name, location, isTimeDevice, isAccessDevice,
                                                                  deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                                  needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                                  timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "0e0d5693-15e4-41fe-8d58-5fce70077ef5") //Suprema
                    {
                        // The serial is converted to uint, so a negative or non-numeric serial
                        // throws and skips the row. Each device gets its own new server object.
                        // This branch does not call InitSDK.
                        dev = SuportedDevices.SupremaConnector(idDevices, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(),
                                                              isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                              needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                              timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "4691422f-76b5-423b-a221-bfbc28aa8830") //Suprema biolite
                    {
                        dev = SuportedDevices.SupremaBioLiteConnector(idDevices, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(),
                                                              isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                              needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                              timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                        // Only the first device created in this call by any branch that tests
                        // supremaInit triggers InitSDK; later ones skip the call.
                        if (!supremaInit)
                        {
                            dev.InitSDK();
                            supremaInit = true;
                        }
                    }
                    else if (type == "0c4a8184-6382-4108-90f6-b7b542dd563d") //Pc Connector
                    {

                        // This branch passes the row's code column and IP address, but no port or
                        // password.
                        dev = SuportedDevices.PCConnector(idDevices, name, location, ipAddress, code,
                                                          isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                          needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                          timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "d43e88a2-0717-401e-a640-96aa4d337ab8") //ZK_DEVICE_NEW
                    {

                        dev = SuportedDevices.ZkNewDevice(idDevices, name, location, password, ipAddress, port, enable, number,
                                                          isTimeDevice, isAccessDevice, isZK_AntiPassback, null, serialNumber,
                                                          deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                          needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                          timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "ff856601-7068-4aaf-b59e-fefa5654e9d3") //Synel
                    {
                        dev = SuportedDevices.FKT58TConnector(idDevices, name, location, password, ipAddress, port, enable, number,
                                                           isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                           needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                           timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "7d2495a1-fa23-40a0-a1f2-5f387ebd768b") //ZKiFace
                    {

                        dev = SuportedDevices.ZKiFaceConnector(idDevices, name, location, password, ipAddress, port, enable, number,
                                                          isTimeDevice, isAccessDevice, isZK_AntiPassback, null, serialNumber,
                                                          deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                          needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                          timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "f34daccb-5441-495d-a9e5-67ad7234d0d5") //suprema Biostar
                    {
                        // This branch passes true for both the time and access roles instead of
                        // the row's flags, so isTimeDevice and isAccessDevice have no effect for
                        // this type. It does not call InitSDK.
                        dev = SuportedDevices.SupremaBioEntryConnector(idDevices, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), true, true,
                                                              deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                              needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                              timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;

                    }
                    else if (type == "ea4d23bd-b9a6-46c1-ad5e-083a0860bb6a") //suprema Xpass2
                    {
                        dev = SuportedDevices.SupremaXpassConnector(idDevices, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(),
                                                              isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                              needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                              timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                        if (!supremaInit)
                        {
                            dev.InitSDK();
                            supremaInit = true;
                        }

                    }
                    else if (type == "dfb2ae7d-5e68-4949-80b5-27b790528e3f") //ZK_USB_NEWVERSION
                    {
                        dev = SuportedDevices.ZkUSB_v10_Connector(idDevices, name, location, password, ipAddress, port, enable, number,
                                                                   isTimeDevice, isAccessDevice, deleteMovimentsAfterImport,
                                                                   isIntegrated, needCardConversion,
                                                                   needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                                   timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "424325e1-33d0-4f6c-b9fb-830f97f8743a") //Mobile App
                    {
                        dev = SuportedDevices.MobileConnector(idDevices, name, location, ipAddress, code,
                                                          isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                          needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                          timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "c0598826-2bcd-49a3-84e3-e143a55d1c3b")
                    {
                        // This uses the same factory as the branch two keys above, but it passes
                        // the row's role flags and calls InitSDK when it is the first such device.
                        dev = SuportedDevices.SupremaBioEntryConnector(idDevices, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), isTimeDevice, isAccessDevice,
                                                              deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                              needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                              timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                        if (!supremaInit)
                        {
                            dev.InitSDK();
                            supremaInit = true;
                        }

                    }
                    else if (type == "4ce6cb71-bf6e-4301-b08b-95d424592084") //suprema Xpass2
                    {
                        // The factory and arguments are identical to the earlier branch that uses
                        // SupremaXpassConnector, under a different key.
                        dev = SuportedDevices.SupremaXpassConnector(idDevices, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(),
                                                              isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                              needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                              timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                        if (!supremaInit)
                        {
                            dev.InitSDK();
                            supremaInit = true;
                        }

                    }
                    else if (type == "8ee29a9c-3c15-434b-a35b-41405b338530") //Biostation2
                    {
                        dev = SuportedDevices.SupremaBiostation2Connector(idDevices, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(),
                                                             isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                             needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                             timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                        if (!supremaInit)
                        {
                            dev.InitSDK();
                            supremaInit = true;
                        }
                    }
                    else if (type == "57da021f-b2a9-4104-93c2-f4a38d73524b") //ZK InBio
                    {
                        // Several arguments are fixed here (an empty string, false, null and 0),
                        // and the serialNumber column is not passed.
                        dev = SuportedDevices.ZKInBioConnector(idDevices, name, location, password, ipAddress, port, enable, number, "", false,
                                                               isTimeDevice, isAccessDevice, isZK_AntiPassback, null, deleteMovimentsAfterImport, 0, isIntegrated, needCardConversion,
                                                               needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                               timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "5d317201-bb42-4227-a37d-781d55cb125f") //KMTronic
                    {
                        // This is the only branch that uses the communicationLogin and
                        // communicationPassword columns.
                        dev = SuportedDevices.KMTronicConector(idDevices, name, location, ipAddress, port, enable, login, password_,
                                                               isTimeDevice, isAccessDevice,
                                                               deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                               needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                               timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "784a4bb1-4c4b-43e6-8207-e575c8643e46") //Firmware2 antigo - indoor
                    {
                        // An extra fixed false is passed before the role flags.
                        dev = SuportedDevices.SupremaFirmware2Connector(idDevices, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(),
                                                              false,
                                                              isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                              needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                              timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                        if (!supremaInit)
                        {
                            dev.InitSDK();
                            supremaInit = true;
                        }
                    }
                    else if (type == "784a4bb1-4c4b-43e6-8207-e575c8643e49") //Universal connector
                    {
                        dev = SuportedDevices.ZkUniversalConnector(idDevices, name, location, password, ipAddress, port, enable, number,
                                                          isTimeDevice, isAccessDevice, isZK_AntiPassback, null, serialNumber,
                                                          deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                          needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                          timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                    }
                    else if (type == "8413ca58-45f0-411b-b85b-19c57ab09faf") //Suprema Face Station
                    {
                        dev = SuportedDevices.SupremaFaceStationConnector(idDevices, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(),
                                                              isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion,
                                                              needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings,
                                                              timezone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                        dev.Enable = enable;
                        if (!supremaInit)
                        {
                            dev.InitSDK();
                            supremaInit = true;
                        }
                    }
                    else if (type == "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2" || //newKMtronic
                             type == "304014cd-fdd7-4996-ad41-fdcd0e1455f0" || //KMtronicInverseRelayControl
                             type == "874a4bb1-4c4b-43e6-8207-e575c8643e44" || //Synel
                             type == "784a4bb1-4c4b-43e6-8207-e575c8643e54")   //Hikvision
                    { }
                    else
                    {
                        // Only keys that match no branch reach this log. The four keys in the
                        // empty branch above are accepted silently, and like unknown keys they
                        // leave dev null.
                        Shared.Log.Error($"{(this.UseCloud ? this.ClientId : "")} Parameters LoadDevices -> Unable to identify device type! deviceType : " + type);
                    }

                    // dev is still null for ignored and unknown type keys, so only connections
                    // that were actually constructed enter the list.
                    if (dev != null)
                        Logic.Parameters.AllDevices.Add(dev);

                }
                catch (Exception w)
                {
                    // This catches failures in column conversion, serial parsing or a factory call
                    // for this row, logs them, and continues with the next row.
                    Shared.Log.Error($"{(this.UseCloud ? this.ClientId : "")} DEVICE - ERROR on parameters! ", w);
                }
            }
        }

        /// <summary>
        /// Runs one pass of the service. The alarm stage and the services stage each have their own
        /// try, so a failure in one does not prevent the stages after it. The worker check at the
        /// end decides whether to start, keep, or force-terminate the background worker.
        /// </summary>
        public void ProcessService()
        {
            // Parameters reload whenever the stored date differs from today, for example on the
            // first pass after midnight. runningDate is updated only after LoadParameters returns,
            // so if LoadParameters throws, the exception leaves this method with the date
            // unchanged and the next pass tries again.
            if(runningDate != DateTime.Now.Date)
            {
                LoadParameters();
                runningDate = DateTime.Now.Date;
            }

            Shared.Log.Debug($"CheckChanges begin at {(this.UseCloud ? this.ClientId : "")}");

            try
            {
                // Alarms are processed only while NeedToProcessPlayAlarm is set.
                if (NeedToProcessPlayAlarm)
                    ProcessAlarms();
                
            }
            catch (Exception ex)
            {
                Shared.Log.Error($"{(this.UseCloud ? this.ClientId : "")} Error processing alarm: " + ex.Message, ex);
            }

            try
            {
                Shared.Log.Debug($"{(this.UseCloud ? this.ClientId : "")} Check services");
                var services = Logic.DbMethods.GetServicesToRun();

                foreach (DataRow serviceRow in services.Rows)
                {
                    // This id is the key used in RunningServices and in every last-run and
                    // next-run update below.
                    string idCloudService = serviceRow["idCloudService"].ToString();

                    //To prevent execute a second time a task that is running
                    if (RunningServices.Contains(idCloudService))
                        continue;

                    // A service with an empty nextRun is not run on this pass. Its next run date
                    // is computed from the schedule columns and stored, and this pass moves on.
                    if(string.IsNullOrEmpty(serviceRow["nextRun"].ToString()))
                    {
                        Logic.DbMethods.UpdateServiceNextRun(idCloudService, SharedUtils.GetNextRunDate(Utils.GetBoolFromString(serviceRow["repeat"].ToString()),
                                                                                                         Convert.ToDateTime(serviceRow["date"]),
                                                                                                         serviceRow["daysToRepeat"].ToString(), 
                                                                                                         serviceRow["time"].ToString(), 
                                                                                                         Utils.GetBoolFromString(serviceRow["repeatTime"].ToString()),
                                                                                                         serviceRow["timeToRepeat"].ToString(),
                                                                                                         serviceRow["repeatDuration"].ToString()));
                    }
                    else
                    {
                        // Each due service runs on its own background thread. The thread marks the
                        // id in RunningServices, records now as the last run, runs the task,
                        // stores a freshly computed next run and clears the mark. serviceRow and
                        // idCloudService are per-iteration variables, so each thread captures its
                        // own row.
                        Thread runTask = new Thread(() => {
                            RunningServices.Add(idCloudService);
                            Logic.DbMethods.UpdateServiceLastRun(idCloudService, DateTime.Now);

                            ExecuteServiceTask(serviceRow);

                            // The next run date is computed only after ExecuteServiceTask returns,
                            // using the same schedule columns as the empty-nextRun case.
                            Logic.DbMethods.UpdateServiceNextRun(idCloudService, SharedUtils.GetNextRunDate(Utils.GetBoolFromString(serviceRow["repeat"].ToString()),
                                                                                                            Convert.ToDateTime(serviceRow["date"]),
                                                                                                            serviceRow["daysToRepeat"].ToString(),
                                                                                                            serviceRow["time"].ToString(),
                                                                                                            Utils.GetBoolFromString(serviceRow["repeatTime"].ToString()),
                                                                                                            serviceRow["timeToRepeat"].ToString(),
                                                                                                            serviceRow["repeatDuration"].ToString()));
                            RunningServices.Remove(idCloudService);
                        });

                        // Background threads do not keep the process alive when it shuts down.
                        runTask.IsBackground = true;
                        runTask.Start();
                    }
                }

            }
            catch (Exception ex)
            {
                Shared.Log.Error($"{(this.UseCloud ? this.ClientId : "")} Error processing if task need to run: " + ex.Message, ex);
            }

            //Thread checker
            if (m_shutdownEvent != null && !m_shutdownEvent.WaitOne(TimeSpan.Zero, true))
            {
                // This branch is reached when the event exists and is unsignalled, meaning the
                // earlier worker has not finished. The Year > 2010 test rules out a start time
                // that was never set, and a TimeToKillThread of 0 or less disables the timeout.
                // For example, with a limit of 30 and a worker started at 10:00, a pass at 10:31
                // forces termination.
                if (threadStarted.Year > 2010 && TimeToKillThread > 0 && threadStarted.AddMinutes(TimeToKillThread) < DateTime.Now)
                {
                    Shared.Log.Debug($"{(this.UseCloud ? this.ClientId : "")} the thread has been running for a long time, forcing thread to terminate");
                    // Signalling the event makes the next pass treat the worker as finished and
                    // start a new one. Set does not stop ExecuteTasks, which never waits on the
                    // event. Join waits at most one second, and only ForceAbort actually aborts
                    // the thread.
                    m_shutdownEvent.Set();
                    workerThread.Join(1000);
                    if (ForceAbort)
                    {
                        workerThread.Abort();
                    }
                }
                else
                {
                    // The worker is still within its time limit, so no new worker starts on this
                    // pass.
                    Shared.Log.Info($"{(this.UseCloud ? this.ClientId : "")} Another thread is running, not check if are task to execute");
                }


            }
            else
            {
                // This is reached when no event exists yet or the last one was signalled, either
                // by a finished worker or by the forced-termination path above. The new
                // unsignalled event marks the new worker as running until the worker sets it.
                m_shutdownEvent = new ManualResetEvent(false);

                workerThread = new Thread(() => { this.ExecuteTasks(); });
                workerThread.IsBackground = true;
                workerThread.Start();
                // threadStarted is recorded right after Start and is the value the timeout check
                // above measures from.
                threadStarted = DateTime.Now;
            }

        }

        /// <summary>
        /// Runs the check routines strictly one after another, in the order listed, on the worker
        /// thread, and then signals completion so ProcessService can start the next worker.
        /// </summary>
        private void ExecuteTasks()
        {
            // The event is copied to a local first, so this worker signals the event it was
            // started with, even if ProcessService has since replaced m_shutdownEvent for a newer
            // worker.
            ManualResetEvent doneEvent = m_shutdownEvent;

            CheckFolderSAP();

            CheckAlerts();
            CheckEmails();
            CheckSMS();
            CheckEmployeesDeleted();
            CheckNotTratedMovements();
            CheckRensanexExcel();
            CheckAutomaticInsOuts();

            CheckSapWS();

            CheckNotTratedTaskMovements();
            CheckAutomaticalyAppovedTaskMovements();

            CheckImportEticadata();

            CheckExportTaksSGM();
            // Setting the event is what allows the next ProcessService pass to start another
            // worker.
            doneEvent.Set();
            Shared.Log.Debug($"{(this.UseCloud ? this.ClientId : "")} End running thread: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");
        }

        #region Common

        /// <summary>
        /// Reports whether the installation runs in cloud mode and, when it does, fills clients
        /// with one "Account_id|ModuleService" string per account returned by GetAccounts. The
        /// settings file next to the entry assembly is decoded with Globals.Decode and split on
        /// '|'. A missing file or a short field list means not cloud, and any exception makes the
        /// result false.
        /// </summary>
        public static bool CheckCloud(out List<string> clients)
        {
            clients = new List<string>();
            bool isCloud = false;
            try
            {
                string AssemblyFolder = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                var connectionString = "";
                if (File.Exists(AssemblyFolder + "\\AppSettings.txt"))
                {
                    var text = File.ReadAllText(AssemblyFolder + "\\AppSettings.txt");
                    var appConfig = Globals.Decode(text, AssemblyFolder).Split('|');
                    // Field 2 is the connection string and field 3 the cloud flag. For example,
                    // "a|b|conn|True" gives connection string "conn" and cloud mode on. Fewer than
                    // four fields means not cloud, and a fourth field that is not a Boolean string
                    // throws into the catch below.
                    connectionString = appConfig.Length > 2 ? appConfig[2] : "";
                    isCloud = (appConfig.Length > 3 && Convert.ToBoolean(appConfig[3]));
                }

                if (isCloud)
                {
                    // An empty connection string makes GetAccounts return an empty table, so cloud
                    // mode can be reported with no clients.
                    var clientsTb = GetAccounts(connectionString);

                    for (int i = 0; i < clientsTb.Rows.Count; i++)
                    {
                        clients.Add(clientsTb.Rows[i]["Account_id"].ToString() + "|" + clientsTb.Rows[i]["ModuleService"].ToString());
                    }
                }

            }
            catch (Exception e)
            {
                isCloud = false;
                Shared.Log.Error("", e);
            }
            return isCloud;
        }

        /// <summary>
        /// Returns the accounts with state above zero, of the cloud account type, that have not
        /// expired. It returns an empty table when the connection string is empty, the query fails,
        /// or no row matches. Expiry is compared through a parameter against today's date at
        /// midnight, so an account expiring today is still included.
        /// </summary>
        public static DataTable GetAccounts(string connectionString)
        {
            DataTable clients = new DataTable();
            string queryAccounts = "select * from Accounts where state > 0 AND AccountType_id = 'TIMETRACK_CLOUD' AND ExpirationDate >= @expirationDate ";
            
            SqlParameter expirationDate = new SqlParameter("@expirationDate", DateTime.Now.Date);
            try
            {
                if (connectionString != "")
                {
                    try
                    {
                        DataSet accounts;
                        // The connection is disposed when the using block ends. The DataSet has
                        // already been filled by then, so its first table stays usable afterwards.
                        using (SqlConnection sql = new SqlConnection(connectionString))
                        {
                            accounts = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(sql, CommandType.Text, queryAccounts, expirationDate);
                        }
                        if (accounts != null && accounts.Tables.Count > 0 && accounts.Tables[0].Rows.Count > 0)
                        {
                            clients = accounts.Tables[0];
                        }
                    }
                    catch (Exception e)
                    {
                        Shared.Log.Error("", e);
                    }


                }
            }
            catch (Exception e)
            {
                Shared.Log.Error("GetAccounts: " + e.Message, e);
            }
            return clients;
        }

        #endregion

        #region Alarms
        /// <summary>
        /// Loads all alarm rows and passes each active alarm that ShouldStartAlarm accepts to
        /// StartAlarm, which checks the minute. An exception from any row ends the loop for this
        /// pass and is logged, so later alarms wait for the next pass.
        /// </summary>
        private void ProcessAlarms()
        {
            try
            {
                DataTable dt = Logic.DbMethods.getAllAlarms(false);
                if (dt == null || dt.Rows.Count == 0)
                    return;

                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    if (Convert.ToBoolean(dr["active"]))
                    {
                        if (ShouldStartAlarm(dr))
                        {
                            StartAlarm(dr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error($"{(this.UseCloud ? this.ClientId : "")} timerStartAlarm_Tick error", ex);
            }
        }

        /// <summary>
        /// Decides whether the alarm applies today, ignoring the time of day. A repeating alarm
        /// matches when daysToRepeat contains today's number, and a one-off alarm matches when its
        /// date is today.
        /// </summary>
        private bool ShouldStartAlarm(System.Data.DataRow row)
        {
            bool result = false;
            bool repetir = Convert.ToBoolean(row["repeat"]);
            if (repetir)
            {
                string DaysToRepeat = row["daysToRepeat"].ToString();
                // DayOfWeek runs from Sunday 0 to Saturday 6, so adding one gives 1 to 7. On a
                // Wednesday the value is "4", which matches a daysToRepeat such as "2,4,6"; the
                // test is a plain substring search on the text.
                string now = ((int)DateTime.Now.DayOfWeek + 1).ToString();
                if (DaysToRepeat.Contains(now))
                {
                    result = true;
                }
            }
            else
            {
                DateTime date = Convert.ToDateTime(row["date"]);
                DateTime now = DateTime.Now;
                if (date.Date == now.Date)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Plays the alarm only when the current hour and minute equal the alarm's time column;
        /// seconds are ignored. On a match, the device list is reloaded and every device selected
        /// by allDevices, or by its id appearing in devicesIds, gets its relay opened for the
        /// configured number of seconds.
        /// </summary>
        private void StartAlarm(System.Data.DataRow row)
        {
            string Time = row["time"].ToString();
            int Delay = GetDelay(row);
            int relay = Convert.ToInt32(row["relay"]);
            bool allDevices = Convert.ToBoolean(row["allDevices"]);
            string DevicesIds = row["devicesIds"].ToString().ToLower();
            DateTime now = DateTime.Now;
            // Hour and minute come from the first two colon-separated fields, so "07:30:00" gives
            // 07:30. A time with no colon throws, and the catch in ProcessAlarms ends the pass.
            string[] timeSplit = Time.Split(':');
            DateTime time = new DateTime(now.Year, now.Month, now.Day, Convert.ToInt32(timeSplit[0]), Convert.ToInt32(timeSplit[1]), 0);
            if (time.Hour == now.Hour && time.Minute == now.Minute)
            {
                // Reloading here makes the alarm use the current device configuration. It also
                // replaces Logic.Parameters.AllDevices for the rest of the service.
                this.LoadDevices();
                Shared.Log.Debug($"{(this.UseCloud ? this.ClientId : "")} Play Alarm at {(this.UseCloud ? this.ClientId : "")}: {time.ToString("HH:mm:ss")}");
                var allDevicesArray = Logic.Parameters.AllDevices;

                foreach (DeviceConnection dev in allDevicesArray)
                {
                    // devicesIds was lowercased above and each device id is lowercased here, so
                    // the match ignores case. It is a substring test against the whole devicesIds
                    // text.
                    if (allDevices || DevicesIds.Contains(dev.IdDevice.ToLower()))
                    {
                        PlayAlarmOnDevice(dev, Delay, relay);
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to 10 seconds when secondsToPlay is DBNull or cannot be converted to an int.
        /// </summary>
        private int GetDelay(System.Data.DataRow row)
        {
            try
            {
                return Convert.ToInt32(row["secondsToPlay"]);
            }
            catch
            {
                return 10;
            }
        }

        /// <summary>
        /// Handles only device kinds accepted by IsSupportedDevice. It connects if the device is
        /// not already connected, opens the relay and logs the result. Kinds in the IsZkDevice
        /// group are disconnected afterwards, while the other supported kind stays connected.
        /// Exceptions are logged here, so one failing device does not stop the loop in StartAlarm.
        /// </summary>
        private void PlayAlarmOnDevice(DeviceConnections.DeviceConnection dev, int delay, int relayToPlay)
        {
            try
            {
                Shared.Log.Debug($"{(this.UseCloud ? this.ClientId : "")} TimeTrackDeviceType: {dev.TimeTrackDeviceType}");

                if (IsSupportedDevice(dev))
                {
                    if (!dev.Connected)
                        dev.ConnectEthernet();

                    bool AlarmOpen = UnlockDeviceDoor(dev, delay, relayToPlay);
                    Shared.Log.Debug(AlarmOpen ? $"{(this.UseCloud ? this.ClientId : "")} Open relay success" : $"{(this.UseCloud ? this.ClientId : "")} Open relay failed");

                    if (IsZkDevice(dev))
                        dev.Disconnect();
                }
                else
                {
                    Shared.Log.Debug($"{(this.UseCloud ? this.ClientId : "")} device not KMTronic!");
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error($"{(this.UseCloud ? this.ClientId : "")} Error playing alarm on device: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Accepts one further enum kind in addition to every kind that IsZkDevice accepts.
        /// </summary>
        private bool IsSupportedDevice(DeviceConnections.DeviceConnection dev)
        {
            return dev.TimeTrackDeviceType == DeviceConnections.DeviceConnection.TimeTrackDevicesType.KMTronic || IsZkDevice(dev);
        }

        /// <summary>
        /// These six enum kinds are both eligible for alarms and disconnected after each alarm.
        /// </summary>
        private bool IsZkDevice(DeviceConnections.DeviceConnection dev)
        {
            return dev.TimeTrackDeviceType == DeviceConnections.DeviceConnection.TimeTrackDevicesType.ZKNew ||
                   dev.TimeTrackDeviceType == DeviceConnections.DeviceConnection.TimeTrackDevicesType.ZKNewWorkCode ||
                   dev.TimeTrackDeviceType == DeviceConnections.DeviceConnection.TimeTrackDevicesType.ZKUSB_v10 ||
                   dev.TimeTrackDeviceType == DeviceConnections.DeviceConnection.TimeTrackDevicesType.ZKiFaceConnector ||
                   dev.TimeTrackDeviceType == DeviceConnections.DeviceConnection.TimeTrackDevicesType.ZKInBio ||
                   dev.TimeTrackDeviceType == DeviceConnections.DeviceConnection.TimeTrackDevicesType.ZKUniversalConnector;
        }

        /// <summary>
        /// A relay value of 1 or 2 opens only that relay. Any other value, such as 0 or 3, opens
        /// relay 1 and then relay 2. Because of &amp;&amp;, relay 2 is not tried if relay 1 reports
        /// failure, and the result is true only when both succeed.
        /// </summary>
        private bool UnlockDeviceDoor(DeviceConnections.DeviceConnection dev, int delay, int relayToPlay)
        {
            if (relayToPlay != 1 && relayToPlay != 2)
            {
                return dev.UnlockDoor(delay, 1) && dev.UnlockDoor(delay, 2);
            }
            else
            {
                return dev.UnlockDoor(delay, relayToPlay);
            }
        }
        #endregion

        /// <summary>
        /// Decides whether a scheduled service is due in the current minute. The day test passes
        /// for a repeating service whose daysToRepeat lists today's number (Sunday is 1), or for a
        /// one-off service dated today. The time test passes on an exact hour-and-minute match with
        /// the time column or, when repeatTime is set, on a match with any repetition inside the
        /// window that begins at that time.
        /// </summary>
        bool ShouldExecuteService(System.Data.DataRow serviceRow)
        {
            bool runService = false;

            DateTime date = Convert.ToDateTime(serviceRow["date"]);

            if (Convert.ToBoolean(serviceRow["repeat"])
                    || DateTime.Now.Date == date.Date)
            {
                // && binds tighter than ||, so this reads as (repeat and today listed) or not
                // repeat. The outer test has already required a one-off service to be dated today.
                if (Convert.ToBoolean(serviceRow["repeat"]) == true
                    && serviceRow["daysToRepeat"].ToString().Contains(((int)DateTime.Now.DayOfWeek + 1).ToString())
                    || Convert.ToBoolean(serviceRow["repeat"]) == false)
                {
                    string time = serviceRow["time"].ToString();
                    bool repeatTime = Convert.ToBoolean(serviceRow["repeatTime"]);
                    string timeToRepeat = serviceRow["timeToRepeat"].ToString();
                    string repeatDuration = serviceRow["repeatDuration"].ToString();

                    DateTime now = DateTime.Now;
                    TimeSpan t = SharedUtils.GetTimeSpanFromString(time);

                    // Only hour and minute are compared, so this check holds for the whole minute.
                    if (t.Hours == now.Hour && t.Minutes == now.Minute)
                    {
                        runService = true;
                    }
                    else if (repeatTime)
                    {
                        // The start time is placed on today's date. If it is still ahead, the
                        // window is taken as having started yesterday, so a window opened at 23:00
                        // is still checked at 00:30.
                        DateTime hourStart = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + time);
                        if (hourStart > DateTime.Now)
                        {
                            hourStart = hourStart.AddDays(-1);
                        }
                        // timeToRepeat and repeatDuration are read as times of day but used as
                        // lengths: their hours, minutes and seconds give the spacing between runs
                        // and the window length measured from the start time.
                        DateTime repeatSpacing = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + timeToRepeat);
                        DateTime spacingFinish = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + repeatDuration);

                        // The first repetition is one spacing after the start time, and finish
                        // closes the window. For example, time 08:00, spacing 00:30, duration
                        // 02:00 and now 09:30 give start 08:30 and finish 10:00; the loop then
                        // tries 08:30, 09:00 and 09:30, and matches on the last.
                        var start = hourStart.AddHours(repeatSpacing.Hour).AddMinutes(repeatSpacing.Minute).AddSeconds(repeatSpacing.Second);
                        var finish = hourStart.AddHours(spacingFinish.Hour).AddMinutes(spacingFinish.Minute).AddSeconds(spacingFinish.Second);

                        //Valid first service to hour, so we valid next hour even if is equal to 0
                        if (repeatSpacing.Hour == 0 && repeatSpacing.Minute == 0)
                            repeatSpacing = new DateTime(repeatSpacing.Year, repeatSpacing.Month, repeatSpacing.Day, 1, 0, 0);

                        // Each step adds the spacing, and a zero spacing was replaced by one hour
                        // just above, so the loop always advances. Like the exact-time check, each
                        // comparison uses only hour and minute, not the date.
                        while (start <= finish)
                        {
                            if (start.Hour == now.Hour && start.Minute == now.Minute)
                            {
                                runService = true;
                                break;
                            }
                            else
                            {
                                start = start.AddHours(repeatSpacing.Hour).AddMinutes(repeatSpacing.Minute).AddSeconds(repeatSpacing.Second);
                            }
                        }
                    }
                }
            }

            return runService;
        }
    }
}
