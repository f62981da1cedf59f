namespace Dorsavan.DataManager
{
    /// <summary>
    /// A rule over an entity (an AppEvent in the rule set).
    /// </summary>
    public interface ICriteria<T>
    {
        bool Meet(T entity);
    }
}
