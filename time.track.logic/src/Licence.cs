using System;
using System.IO;

namespace time.track.logic
{
    /// <summary>
    /// What the product's licence allows the service (SMS, cloud demo limits). A licence is issued
    /// and signed by the product's licensing: a licence file beside the service for a local
    /// installation, the licensing server for a cloud account. Neither the signature check nor the
    /// licensing server is part of this repository, so no licence is ever granted here: NumberSms
    /// and NumberSMSCloud stay 0 and the service sends no SMS.
    /// </summary>
    public class Licence
    {
        public const string LicenceFileName = "timetrack.lic";

        // A new licence put beside the service replaces the current one on the next UpdateLicence.
        public const string LicenceUpdateFileName = "timetrack.lic.update";

        /// <summary>
        /// SMS the local licence allows (alert and manual SMS sent count against it).
        /// </summary>
        public int NumberSms { get; private set; }

        /// <summary>
        /// SMS the cloud account's licence allows.
        /// </summary>
        public int NumberSMSCloud { get; private set; }

        /// <summary>
        /// The cloud account is a demo: the service imports no more than CloudDemoMovsLimit movements.
        /// </summary>
        public static bool CloudDemo { get; private set; }

        public static int CloudDemoMovsLimit { get; private set; }

        /// <summary>
        /// Reads the licence of the module from the licence file beside the service.
        /// </summary>
        public Version GetLicenceInfo(string module)
        {
            NumberSms = 0;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LicenceFileName);
            if (!File.Exists(path))
                utils.Shared.Log.Warn("No licence file " + path + ": module " + module + " has no licence");
            else
                utils.Shared.Log.Warn("The licence file " + path + " can't be verified (the licence signature check is not part of this installation): module " + module + " has no licence");

            return new Version();
        }

        /// <summary>
        /// Takes a new licence file found in directory (LicenceUpdateFileName) as the service's
        /// licence file; true when one was taken.
        /// </summary>
        public bool UpdateLicence(string directory)
        {
            try
            {
                string update = Path.Combine(directory, LicenceUpdateFileName);
                if (!File.Exists(update))
                    return false;

                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LicenceFileName);
                File.Copy(update, path, true);
                File.Delete(update);
                return true;
            }
            catch (Exception e)
            {
                utils.Shared.Log.Error("Error updating the licence from " + directory, e);
                return false;
            }
        }

        /// <summary>
        /// Asks the licensing server for the cloud account's licence. Stand-in: the licensing server
        /// can't be had here, so the account's licence is always refused (no SMS).
        /// </summary>
        public Version GetLicenceInfoCloud(string clientId, Logic logic, string module)
        {
            NumberSMSCloud = 0;
            utils.Shared.Log.Warn("Cloud licence of account " + clientId + " (module " + module + ") refused: no licensing server");
            return new Version();
        }

        /// <summary>
        /// Records an SMS sent under the licence.
        /// </summary>
        public static void AddMessage(string source, string number, string message, string client)
        {
            utils.Shared.Log.Info(string.Format("SMS sent under the licence of {0} ({1}) to {2}: {3}", client, source, number, message));
        }
    }
}
