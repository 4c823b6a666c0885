/*
 * Supplies the current time as a DateTimeOffset through one Now property.
 */
using System;

namespace General.Utilities
{
    public interface IDateTimeOffsetProvider
    {
        DateTimeOffset Now { get; }
    }
}
