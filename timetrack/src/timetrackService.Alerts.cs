using time.track.logic;

// The tests run the service's jobs.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("timetrack.Tests")]

namespace time.track
{
    partial class timetrackService
    {
        // The SAP helper of the SAP alerts (ProcessAlertsSAP), on the account's Logic.
        private SAP sap
        {
            get { return new SAP(Logic); }
        }
    }
}

// The data-object namespace timetrackService.CheckAlerts.cs imports (no type of it is used).
namespace DataObj
{
}
