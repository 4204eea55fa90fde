/*
 * An internal class with an empty constructor and no state.
 */
namespace AutotuningModule
{
    internal class BaseClass
    {
        public BaseClass()
        {

        }
    }
}
