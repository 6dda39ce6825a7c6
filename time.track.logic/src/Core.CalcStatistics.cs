/*
 * Recomputes which employees fall into each attendance status at the current moment and passes the
 * lists to addStatisticsToDB. calcStatistics loads the day information and appends every
 * schedule's operations to the shared Operations list. It sorts that list, discards operations
 * already in the past and turns some of them into schedule exclusions.
 * LoadEmployeesInfoBasedOnTheLastMovs receives the remaining schedules and exclusions and fills
 * the status lists by ref, then a fixed sequence of passes removes each id from lower-priority
 * lists. CoreOperations, CoreSchedules and DaysInformation are the plain data carriers these steps
 * read.
 */
using time.track.logic.Resources.Localization;
using System;
using System.Collections;
using System.Data;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Runs the whole recalculation inside one try block, so any failure is logged and
        /// swallowed rather than thrown to the caller; the status lists may then be left partly
        /// filled and Operations already trimmed.
        /// </summary>
        public void calcStatistics()
        {
            try
            {
                // The account id prefix is only added when the cloud database is in use.
                time.track.utils.Shared.Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + " Start Recalc statistics " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // Captured once so every later comparison (past operations, exempt schedule dates,
                // the status lookup) uses the same instant.
                _logic.Core.DateToday = DateTime.Now;

                // Operations is a Core field that survives between calls; it is only created on
                // the first run and is otherwise appended to and trimmed, never recreated.
                if (Operations == null)
                {
                    Operations = new ArrayList();
                }

                // Each run starts every status list empty, replacing the lists published by the
                // previous run.
                _logic.Core.EmployeesIN = new ArrayList();

                _logic.Core.EmployeesLATE = new ArrayList();
                _logic.Core.EmployeesONBREAK = new ArrayList();
                _logic.Core.EmployeesLATEOUT = new ArrayList();
                _logic.Core.EmployeesFAULTS = new ArrayList();
                _logic.Core.EmployeesEXTRAHOURS = new ArrayList();
                _logic.Core.EmployeesVACANCIES = new ArrayList();
                _logic.Core.EmployeesABCENSES = new ArrayList();
                _logic.Core.EmployeesOthers = new ArrayList();

                // Schedule ids of past type 2 operations; their schedules are taken out of
                // validSchedules before the status lookup.
                var idsRemoveFromMovs = new ArrayList();
                // Schedule ids passed to LoadEmployeesInfoBasedOnTheLastMovs as exclusions, filled
                // from upcoming type 3 operations and future-dated exempt schedules.
                var idsRemoveFromStatistics = new ArrayList();
                
                DaysInformation di = _logic.Core.LoadDayInformation(_logic.Core.DateToday);

                // Must run before the sort so the newly loaded operations take part in the
                // ordering and the past-operation trimming.
                AddNewOperations(di);

                // The trimming loop below relies on this ascending order: it stops at the first
                // operation that is not yet in the past.
                Operations.Sort(new OperationComparer(SortDirection.Asc));

                if (Operations.Count > 0)
                {
                    // Indexing position 0 is only valid because of the Count check above.
                    CoreOperations o = (CoreOperations) Operations[0];

                    //Confirma-se que operações já passaram, neste caso, não são necessárias para calcular o estado atual do funcionário e removem-se
                    while (_logic.Core.DateToday > o.OperationTime)
                    {
                        // Only type 2 operations leave a trace when discarded; past operations of
                        // any other type are dropped silently.
                        if (o.OperationType == 2)
                        {
                            idsRemoveFromMovs.Add(o.IdCoreSchedule);
                        }

                        // ArrayList.Remove deletes the first element equal to the given object,
                        // which here is the head element itself.
                        Operations.Remove(Operations[0]);

                        // Without this break the next line would index an empty list once every
                        // operation has passed.
                        if (Operations.Count <= 0)
                        {
                            break;
                        }

                        o = (CoreOperations) Operations[0];
                    }

                    // Everything left now lies at or after DateToday, so this scan only sees
                    // upcoming operations.
                    for (int i = 0; i < Operations.Count; i++)
                    {
                        CoreOperations cop = (CoreOperations) Operations[i];

                        //faltas, ausencias e ferias
                        if (cop.OperationType == 3)
                        {
                            idsRemoveFromStatistics.Add(cop.IdCoreSchedule);
                        }
                    }
                }

                // The day-level vacation, absence and fault lists are copied in before the lookup,
                // which receives these lists by ref and can add to them.
                _logic.Core.EmployeesVACANCIES.AddRange(di.EmployeesOnVacations);
                _logic.Core.EmployeesABCENSES.AddRange(di.EmployeesOnAbsences);
                _logic.Core.EmployeesFAULTS.AddRange(di.EmployeesFault);

                // A separate copy is iterated because validSchedules is modified inside the loop,
                // and removing from the list being enumerated would throw
                // InvalidOperationException.
                var auxSchedules = new ArrayList();

                auxSchedules.AddRange(di.CoreSchedules);

                var validSchedules = new ArrayList();

                validSchedules.AddRange(auxSchedules);

                foreach (CoreSchedules cs in auxSchedules)
                {
                    // The flag is read from the first schedule row; the Rows.Count guard skips the
                    // check for a schedule with an empty table, which then counts as not exempt.
                    if (cs.Schedule.Rows.Count > 0 && Convert.ToBoolean(cs.Schedule.Rows[0]["isento"]))
                    {
                        // A past-day exempt schedule skips the rest of the body, including the
                        // idsRemoveFromMovs check, so it always stays in validSchedules.
                        if (cs.Date.Date < _logic.Core.DateToday.Date)
                        {
                            continue;
                        }

                        // A future-day exempt schedule is excluded from statistics; one dated
                        // today is neither skipped nor excluded.
                        if (cs.Date.Date > _logic.Core.DateToday.Date)
                        {
                            idsRemoveFromStatistics.Add(cs.Id);
                        }
                    }

                    // Linear search; the break stops after the first match since the schedule has
                    // just been removed once.
                    foreach (int id in idsRemoveFromMovs)
                    {
                        if (cs.Id == id)
                        {
                            validSchedules.Remove(cs);

                            break;
                        }
                    }
                }

                // Properties cannot be passed by ref in C#, so the lists are copied into locals
                // for the call below and written back afterwards.
                ArrayList employeesIn = _logic.Core.EmployeesIN;
                ArrayList employeesLate = _logic.Core.EmployeesLATE;
                ArrayList employeesLateOut = _logic.Core.EmployeesLATEOUT;
                ArrayList employeesOnBreak = _logic.Core.EmployeesONBREAK;
                ArrayList employeesFaults = _logic.Core.EmployeesFAULTS;
                ArrayList employeesVacations = _logic.Core.EmployeesVACANCIES;
                ArrayList employeesAbcenses = _logic.Core.EmployeesABCENSES;
                ArrayList employeesExtraHours = _logic.Core.EmployeesEXTRAHOURS;
                ArrayList employeesOthers = _logic.Core.EmployeesOthers;

                // Fills the locals from each schedule's latest movements, skipping schedule ids
                // listed in idsRemoveFromStatistics; the seeded vacation, absence and fault
                // entries are already present.
                _logic.Core.LoadEmployeesInfoBasedOnTheLastMovs(validSchedules, idsRemoveFromStatistics, _logic.Core.DateToday,
                                                                          ref employeesIn, ref employeesLate,
                                                                          ref employeesLateOut,
                                                                          ref employeesOnBreak,
                                                                          ref employeesFaults, ref employeesVacations,
                                                                          ref employeesAbcenses,
                                                                          ref employeesExtraHours,
                                                                          ref employeesOthers);

                //Processa-se a filtragem por prioridades de pessoal
                //esta filtragem só remove quem deverá ser ignorado

                //Pessoas que entraram
                //Filtragem para remover em todos as prioridades inferiores a entrada
                foreach (string id in employeesIn)
                {
                    // ArrayList.Remove drops only the first equal entry, so an id stored twice in
                    // a list leaves one copy behind.
                    if (employeesLateOut.Contains(id))
                    {
                        employeesLateOut.Remove(id);
                    }

                    if (employeesOnBreak.Contains(id))
                    {
                        employeesOnBreak.Remove(id);
                    }

                    if (employeesFaults.Contains(id))
                    {
                        employeesFaults.Remove(id);
                    }

                    if (employeesVacations.Contains(id))
                    {
                        employeesVacations.Remove(id);
                    }

                    if (employeesAbcenses.Contains(id))
                    {
                        employeesAbcenses.Remove(id);
                    }

                    if (employeesExtraHours.Contains(id))
                    {
                        employeesExtraHours.Remove(id);
                    }

                    if (employeesOthers.Contains(id))
                    {
                        employeesOthers.Remove(id);
                    }
                }

                //Pessoas que entraram e que têm estão de pausa
                //Filtragem para remover em todos as prioridades inferiores a entrada
                foreach (string id in employeesOnBreak)
                {
                    if (employeesLateOut.Contains(id))
                    {
                        employeesLateOut.Remove(id); //se existirem estão nas duas prioridades
                    }

                    if (employeesFaults.Contains(id))
                    {
                        employeesFaults.Remove(id);
                    }

                    if (employeesVacations.Contains(id))
                    {
                        employeesVacations.Remove(id);
                    }

                    if (employeesAbcenses.Contains(id))
                    {
                        employeesAbcenses.Remove(id);
                    }

                    if (employeesExtraHours.Contains(id))
                    {
                        employeesExtraHours.Remove(id);
                    }

                    if (employeesOthers.Contains(id))
                    {
                        employeesOthers.Remove(id);
                    }
                }

                //Pessoas que entraram e estão a fazer horas extraordinárias
                //Filtragem para remover em todas as prioridades inferiores a entrada
                foreach (string id in employeesExtraHours)
                {
                    if (employeesLateOut.Contains(id))
                    {
                        employeesLateOut.Remove(id);
                    }

                    if (employeesFaults.Contains(id))
                    {
                        employeesFaults.Remove(id);
                    }

                    if (employeesVacations.Contains(id))
                    {
                        employeesVacations.Remove(id);
                    }

                    if (employeesAbcenses.Contains(id))
                    {
                        employeesAbcenses.Remove(id);
                    }

                    if (employeesOthers.Contains(id))
                    {
                        employeesOthers.Remove(id);
                    }
                }

                //Pessoas que têm férias autorizadas e não entraram
                //Filtragem para remover em todos as prioridades inferiores a entrada
                foreach (string id in employeesVacations)
                {
                    if (employeesLate.Contains(id))
                    {
                        employeesLate.Remove(id);
                    }

                    if (employeesLateOut.Contains(id))
                    {
                        employeesLateOut.Remove(id);
                    }

                    if (employeesFaults.Contains(id))
                    {
                        employeesFaults.Remove(id);
                    }

                    if (employeesAbcenses.Contains(id))
                    {
                        employeesAbcenses.Remove(id);
                    }

                    if (employeesOthers.Contains(id))
                    {
                        employeesOthers.Remove(id);
                    }
                }

                //Pessoas que têm ausencias mas não férias autorizadas e não entraram
                //Filtragem para remover em todos as prioridades inferiores a entrada
                foreach (string id in employeesAbcenses)
                {
                    if (employeesLate.Contains(id))
                    {
                        employeesLate.Remove(id);
                    }

                    if (employeesLateOut.Contains(id))
                    {
                        employeesLateOut.Remove(id);
                    }

                    if (employeesFaults.Contains(id))
                    {
                        employeesFaults.Remove(id);
                    }

                    if (employeesOthers.Contains(id))
                    {
                        employeesOthers.Remove(id);
                    }
                }

                //Pessoas que faltaram
                //Filtragem para remover em todos as prioridades inferiores a entrada
                foreach (string id in employeesFaults)
                {
                    if (employeesLate.Contains(id))
                    {
                        employeesLate.Remove(id);
                    }

                    if (employeesLateOut.Contains(id))
                    {
                        employeesLateOut.Remove(id);
                    }

                    if (employeesOthers.Contains(id))
                    {
                        employeesOthers.Remove(id);
                    }
                }

                //Pessoas que chegaram atrasadas
                //Remove se estiverem de saida antecipada
                //Filtragem para remover em todos as prioridades inferiores a entrada
                foreach (string id in employeesLate)
                {
                    if (employeesLateOut.Contains(id))
                    {
                        employeesLateOut.Remove(id);
                    }

                    if (employeesOthers.Contains(id))
                    {
                        employeesOthers.Remove(id);
                    }
                }

                //Pessoas que marcaram saida antecipada
                //Filtragem para remover em todos as prioridades inferiores a entrada
                foreach (string id in employeesLateOut)
                {
                    if (employeesOthers.Contains(id))
                    {
                        employeesOthers.Remove(id);
                    }
                }

                // Writes the locals back, which also picks up any list the by-ref call replaced
                // with a new instance.
                _logic.Core.EmployeesIN = employeesIn;
                _logic.Core.EmployeesLATE = employeesLate;
                _logic.Core.EmployeesLATEOUT = employeesLateOut;
                _logic.Core.EmployeesONBREAK = employeesOnBreak;
                _logic.Core.EmployeesFAULTS = employeesFaults;
                _logic.Core.EmployeesVACANCIES = employeesVacations;
                _logic.Core.EmployeesABCENSES = employeesAbcenses;
                _logic.Core.EmployeesEXTRAHOURS = employeesExtraHours;
                _logic.Core.EmployeesOthers = employeesOthers;

                // Always passed as an empty string here.
                string strEmployeesInNotInactive = string.Empty;

                // Persists the filtered lists; this is the only output of the method besides the
                // log lines.
                _logic.Core.addStatisticsToDB(_logic.Core.EmployeesIN, _logic.Core.EmployeesLATE, _logic.Core.EmployeesLATEOUT, _logic.Core.EmployeesFAULTS, _logic.Core.EmployeesONBREAK, _logic.Core.EmployeesVACANCIES, _logic.Core.EmployeesABCENSES, _logic.Core.EmployeesEXTRAHOURS, strEmployeesInNotInactive, _logic.Core.EmployeesOthers);
            }
            catch (Exception ex)
            {
                // The exception is logged with the account prefix and not rethrown, so callers
                // cannot tell a failed run from a successful one.
                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Error calc statistics: " + ex.Message, ex);
            }
            finally
            {
                // Logged in finally, so the finish line appears after both successful and failed
                // runs.
                time.track.utils.Shared.Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Finish Recalc statistics " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Appends the operations of every schedule of the day to the shared Operations list
        /// without checking for entries already present; newDay.CoreSchedules must not be null, but
        /// a schedule whose Operations is null is skipped.
        /// </summary>
        public void AddNewOperations(DaysInformation newDay)
        {
            for (int i = 0; i < newDay.CoreSchedules.Count; i++)
            {
                CoreSchedules cs = (CoreSchedules) newDay.CoreSchedules[i];

                if (cs.Operations != null)
                {
                    Operations.AddRange(cs.Operations);
                }
            }
        }
    }

    /// <summary>
    /// One scheduled event of a schedule instance: when it happens, a numeric type (calcStatistics
    /// reacts to types 2 and 3), the owning schedule id, an alarm flag and the employees involved.
    /// </summary>
    public class CoreOperations
    {
        #region Atributes

        /**<summary>The Core Operation time.</summary>**/       
        private DateTime operationTime;

        /**<summary>The Core Operation type.</summary>**/        
        private int operationType;

        /**<summary>The Core Id schedule.</summary>**/    
        private int idCoreSchedule;

        /**<summary>The Core Operation alarm.</summary>**/       
        private bool alarm;

        /**<summary>The Core employees.</summary>**/       
        private ArrayList employees;

        #endregion

        #region Public Properties

        /**<summary>The Core Operation time.</summary>**/
        public DateTime OperationTime
        {
            get { return operationTime; }
            set { operationTime = value; }
        }

        /**<summary>The Core Operation type.</summary>***/
        public int OperationType
        {
            get { return operationType; }
            set { operationType = value; }
        }

        /**<summary>The Core Id schedule.</summary>***/
        public int IdCoreSchedule
        {
            get { return idCoreSchedule; }
            set { idCoreSchedule = value; }
        }

        /**<summary>The Core Operation alarm.</summary>***/
        public bool Alarm
        {
            get { return alarm; }
            set { alarm = value; }
        }

        /**<summary>The Core employees.</summary>***/
        public ArrayList Employees
        {
            get { return employees; }
            set { employees = value; }
        }

        #endregion

        /// <summary>
        /// Starts with the alarm off and an empty employee list, so Employees is never null after
        /// construction.
        /// </summary>
        public CoreOperations(DateTime oTime, int oType, int idCoreSchedule)
        {
            operationTime = oTime;
            operationType = oType;
            this.idCoreSchedule = idCoreSchedule;
            alarm = false;
            employees = new ArrayList();
        }

    }

    /// <summary>
    /// One schedule applied on one date to a set of employees, with its schedule and break rows and
    /// its timed operations; calcStatistics reads the "isento" column of the first Schedule row.
    /// </summary>
    public class CoreSchedules
    {
        #region Atributes

        /**<summary>The Core id.</summary>***/
        private int id;

        /**<summary>The Core date.</summary>***/
        private DateTime date;

        /**<summary>The Core schedule id.</summary>***/
        private string idSchedule;

        /**<summary>The Core list of employees.</summary>*****/
        private ArrayList employees;

        /**<summary>The Core schedule.</summary>*****/
        private DataTable schedule;

        /**<summary>The Core breaks.</summary>*****/
        private DataTable breaks;

        /**<summary>The Core list of operations.</summary>*****/
        private ArrayList operations;

        #endregion

        /// <summary>
        /// Leaves every field null, including Schedule, so Schedule must be assigned before
        /// calcStatistics reads it.
        /// </summary>
        public CoreSchedules()
        {
        }

        /// <summary>
        /// Creates empty schedule and break tables but leaves Operations null; AddNewOperations
        /// skips a schedule until Operations is assigned.
        /// </summary>
        public CoreSchedules(int id, DateTime date, string idSchedule, ArrayList empl)
        {
            this.id = id;
            this.date = date;
            this.idSchedule = idSchedule;
            employees = empl;
            schedule = new DataTable();
            breaks = new DataTable();
        }

        #region Public Properties

        /**<summary>The Core id.</summary>***/
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /**<summary>The Core date.</summary>***/
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /**<summary>The Core schedule id.</summary>***/
        public string IdSchedule
        {
            get { return idSchedule; }
            set { idSchedule = value; }
        }

        /**<summary>The Core list of employees.</summary>*****/
        public ArrayList Employees
        {
            get { return employees; }
            set { employees = value; }
        }

        /**<summary>The Core schedule.</summary>*****/
        public DataTable Schedule
        {
            get { return schedule; }
            set { schedule = value; }
        }

        /**<summary>The Core breaks.</summary>*****/
        public DataTable Breaks
        {
            get { return breaks; }
            set { breaks = value; }
        }

        /**<summary>The Core list of operations.</summary>*****/
        public ArrayList Operations
        {
            get { return operations; }
            set { operations = value; }
        }
       
        #endregion
    }

    /// <summary>
    /// Informação do dia
    /// </summary>
    public class DaysInformation
    {
        #region Atributes

        /**<summary>The Core today date.</summary>**/       
        private DateTime date;

        /**<summary>The Core holidays.</summary>*******/       
        private DataRow[] holidays;

        /**<summary>The Core employees with vacations.</summary>*******/      
        private ArrayList employeesOnVacations;

        /**<summary>The Core employees with Absences.</summary>*******/       
        private ArrayList employeesOnAbsences;

        /**<summary>The Core employees with Faults.</summary>*******/       
        private ArrayList employeesFault;

        /**<summary>The Core schedules.</summary>*******/     
        private ArrayList coreSchedules;

        /**<summary>The Core employees.</summary>*******/       
        private ArrayList employees;
        #endregion

        #region Public Properties

        /**<summary>The Core today date.</summary>**/
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /**<summary>The Core holidays.</summary>*******/
        public DataRow[] Holidays
        {
            get { return holidays; }
            set { holidays = value; }
        }

        /**<summary>The Core employees with vacations.</summary>*******/
        public ArrayList EmployeesOnVacations
        {
            get { return employeesOnVacations; }
            set { employeesOnVacations = value; }
        }

        /**<summary>The Core employees with Absences.</summary>*******/
        public ArrayList EmployeesOnAbsences
        {
            get { return employeesOnAbsences; }
            set { employeesOnAbsences = value; }
        }

        /**<summary>The Core employees with Faults.</summary>*******/
        public ArrayList EmployeesFault
        {
            get { return employeesFault; }
            set { employeesFault = value; }
        }

        /**<summary>The Core schedules.</summary>*******/
        public ArrayList CoreSchedules
        {
            get { return coreSchedules; }
            set { coreSchedules = value; }
        }

        /**<summary>The Core employees.</summary>*******/
        public ArrayList Employees
        {
            get { return employees; }
            set { employees = value; }
        }
        #endregion

        /// <summary>
        /// Leaves every list null; calcStatistics calls AddRange on the vacation, absence and fault
        /// lists, which throws ArgumentNullException on null, so those lists must be assigned
        /// first.
        /// </summary>
        public DaysInformation()
        {
        }

        /// <summary>
        /// Initialises every collection empty, including a zero-length holidays array, so nothing
        /// needs a null check afterwards.
        /// </summary>
        public DaysInformation(DateTime date)
        {
            this.date = date;
            holidays = new DataRow[0];
            employeesOnVacations = new ArrayList();
            employeesOnAbsences = new ArrayList();
            employeesFault = new ArrayList();
            coreSchedules = new ArrayList();
            employees = new ArrayList();
        }
    }
}
