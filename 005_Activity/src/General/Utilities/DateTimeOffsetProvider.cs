/*
 * Supplies the current local time with its UTC offset through IDateTimeOffsetProvider.
 */
using System;

namespace General.Utilities
{
    public class DateTimeOffsetProvider : IDateTimeOffsetProvider
    {
        public DateTimeOffset Now => DateTimeOffset.Now;
    }
}
