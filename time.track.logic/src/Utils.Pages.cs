using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace time.track.logic
{
    public static partial class Utils
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// The day's name in the current culture.
        /// </summary>
        public static string GetWeekDayName(DateTime date)
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(date.DayOfWeek);
        }

        /// <summary>
        /// length random letters and digits.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder text = new StringBuilder(length);
            lock (random)
            {
                for (int i = 0; i < length; i++)
                {
                    text.Append(chars[random.Next(chars.Length)]);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The values as a list of quoted texts for the database and the report criteria: ('a', 'b').
        /// </summary>
        public static string toSGDBValue(this object[] values)
        {
            return "(" + string.Join(", ", values.Select(value => "'" + Convert.ToString(value).Replace("'", "''") + "'")) + ")";
        }
    }
}
