/*
 * Declares one enumeration, Rule, nested in a class, with a single member.
 */
namespace time.track.logic
{
    public class enum_rule
    {
        public enum Rule
        {
            packageHour
        }
    }
}
