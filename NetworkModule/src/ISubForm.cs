namespace NetworkModule
{
    /// <summary>
    /// A screen hosted by the main window: it starts its loading once when shown and refreshes its
    /// view on every status cycle.
    /// </summary>
    public interface ISubForm
    {
        void StartInitialLoading();
        void CyclicUpdateViewData();
    }
}
