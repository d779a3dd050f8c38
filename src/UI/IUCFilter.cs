using SocketMonitor.Filter;

namespace SocketMonitor.UI
{
    /// <summary>
    /// A filter panel of the filter dialog: SetData shows a list, GetData returns what was entered.
    /// </summary>
    public interface IUCFilter<T>
    {
        void SetData(DisableListT<T> data);
        DisableListT<T> GetData();
    }
}
