// Stand-in for DevExpress.Utils.DefaultBoolean, written from its callers in OptionEtherCAT and OptionMotorDBSERVO2: a
// three-state option where Default leaves the choice to the control.
namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }
}
