#region Using Directives

using System.Collections;
using System.Collections.Generic;
using Talderia.Dorsavan.Data;

#endregion

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// Page of application rows from the data layer; hasNextPage tells the caller whether another
    /// page can be requested.
    /// </summary>
    public class GetApplicationResult : BaseResult<ApplicationRow>
    {
        public GetApplicationResult(bool hasNextPage, IEnumerable<ApplicationRow> data): base(hasNextPage, data)
        {
        }         
    }
}
