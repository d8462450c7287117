/*
 * Parses a date in the current culture and formats it as year-month-day.
 */
using System;

namespace Garlerex.Util
{
    class TrataDatas
    {
        internal static string DataYyyMmDd(string dataOrigem)
        {
            DateTime dataConvertida = Convert.ToDateTime(dataOrigem);
            return string.Format("{0:yyy-MM-dd}", dataConvertida);
        }
    }
}
