namespace time.track.logic
{
    /// <summary>
    /// One account's working context: the database methods, the parameters read from the
    /// database and the Core that computes on them.
    /// </summary>
    public class Logic
    {
        public DataLayer.DataLayer DbMethods;

        public Parameters Parameters;

        public Core Core;

        public Logic(string connectionString)
        {
            DbMethods = new DataLayer.DataLayer(connectionString);
            Parameters = new Parameters(DbMethods);
            Core = new Core(this);
        }
    }
}
