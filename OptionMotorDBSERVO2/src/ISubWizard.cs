/*
 * Declares what a wizard page exposes: its title, which navigation buttons show and their text, an
 * event to request the next page, and hooks for init, leave, cancel and periodic refresh.
 */
namespace OptionMotorDBSERVO2 {
    interface ISubWizard {
        string Title { get; }
        bool ShowPrevButton { get; }
        bool ShowNextButton { get; }
        bool ShowCancelButton { get; }
        string ButtonTextPrev { get; }
        string ButtonTextNext { get; }
        string ButtonTextCancel { get; }
        event System.EventHandler NextPageRequested;
        void InitPage();
        bool TryLeavePage();
        bool TryCancel();
        void CyclicUpdate();
    }
}
