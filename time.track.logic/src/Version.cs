namespace time.track.logic
{
    /// <summary>
    /// The licence information of a module, as returned by Licence.GetLicenceInfo and
    /// Licence.GetLicenceInfoCloud (the service reads nothing from it).
    /// </summary>
    public class Version
    {
        /// <summary>
        /// The licence includes the import/export module (the portal's SAP pages); no licence is granted here, so it stays false.
        /// </summary>
        public bool ModuleExportation { get; private set; }
    }
}
