#region Using Directives

using System.Collections;
using System.Collections.Generic;
using Talderia.Dorsavan.Data;

#endregion

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// Page of web rows; hasNextPage tells the caller whether another page follows.
    /// </summary>
    public class GetWebResult : BaseResult<WebRow>
    {
        public GetWebResult(bool hasNextPage, IEnumerable<WebRow> data) : base(hasNextPage, data)
        {
        }            
    }
}
