using System.ComponentModel;

namespace time.track.logic
{
    public class enum_reasons
    {
        /// <summary>
        /// System reasons; the description holds the reason id.
        /// </summary>
        public enum Reasons
        {
            [Description("de0032ab-357b-42e9-9188-d61592dbe2c5")]
            Lates
        }
    }
}
