/*
 * Legend placement: one common legend, or separate legends inside or outside the pane.
 */
namespace AutotuningModule
{
    internal enum LegendMode
    {
        Common,
        SeparateInsidePane,
        SeparateOutsidePane
    }
}
