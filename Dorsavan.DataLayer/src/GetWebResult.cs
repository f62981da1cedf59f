#region Using Directives

using System.Collections;
using System.Collections.Generic;
using Talderia.Dorsavan.Data;

#endregion

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// Page of web rows; isNextPage tells the caller whether another page follows.
    /// </summary>
    public class GetWebResult : BaseResult<WebRow>
    {
        public GetWebResult(bool isNextPage, IEnumerable<WebRow> data) : base(isNextPage, data)
        {
        }            
    }
}
