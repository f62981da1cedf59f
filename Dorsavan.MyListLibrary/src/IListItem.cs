namespace Talderia.Dorsavan.MyListLibrary
{
    /// <summary>
    /// Contract for every row in the list, both data rows and header rows.
    /// </summary>
    public interface IListItem
    {
        /// <summary>
        /// 标记一行是否为数据行, true:数据行, false:表头行
        /// </summary>
        bool IsDataRow { get; }

        bool IsLastRow { get; }

        bool IsSelected { get; set; }

        void ChangeWithoutUpdateSelected(bool value);
    }
}
