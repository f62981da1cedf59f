using System.Collections.Generic;

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// One page of rows, and whether a further page follows.
    /// </summary>
    public class BaseResult<T>
    {
        public IEnumerable<T> Data { get; private set; }
        public bool HasNextPage { get; private set; }

        public BaseResult(bool hasNextPage, IEnumerable<T> data)
        {
            HasNextPage = hasNextPage;
            Data = data;
        }
    }
}
