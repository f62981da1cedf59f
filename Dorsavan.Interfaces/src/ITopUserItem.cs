/*
 * Describes one entry pairing a user id and name with a duration, as returned by LoadToolTip.
 */
using System;

namespace Talderia.Dorsavan.Interfaces
{
    public interface ITopUserItem
    {
        long UserId { get; set; }
        string UserName { get; set; }
        TimeSpan Duration { get; set; }
    }
}
