#region Using Directives

using System.Collections;
using System.Collections.Generic;
using Talderia.Dorsavan.Data;

#endregion

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// Page of pause rows from the data layer; hasNextPage tells the caller whether another page
    /// follows.
    /// </summary>
    public class GetPauseResult : BaseResult<PauseRow>
    {
        public GetPauseResult(bool hasNextPage, IEnumerable<PauseRow> data): base(hasNextPage, data)
        {
        }        
    }

}
