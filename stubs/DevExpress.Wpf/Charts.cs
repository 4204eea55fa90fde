// Stand-in for DevExpress.Xpf.Charts (not the vendor's library): the crosshair enums that
// AutotuningModule's graph view model names.
namespace DevExpress.Xpf.Charts
{
    public enum CrosshairSnapMode
    {
    }

    public enum CrosshairContentShowMode
    {
    }

    public enum CrosshairLinesMode
    {
        Free
    }
}
