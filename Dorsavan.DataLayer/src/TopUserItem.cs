using System;
using Talderia.Dorsavan.Interfaces;

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// One entry of a row's top-user tooltip: a user and their time.
    /// </summary>
    public class TopUserItem : ITopUserItem
    {
        public long UserId { get; set; }
        public string UserName { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
