/*
 * Declares what an apps view model offers callers: its row count and search text, list refresh and
 * paging via More, a PopModel of flags, and top-user items for an id.
 */
using System.Collections.Generic;

namespace Talderia.Dorsavan.Interfaces
{
    public interface IAppsViewModel
    {
        int RowCount { get; }
        string SearchText { get; }
        void UpdateListWithoutGraphs();
        PopModel GetPopModel();
        void More();
        List<ITopUserItem> LoadToolTip(long id);
    }
}
