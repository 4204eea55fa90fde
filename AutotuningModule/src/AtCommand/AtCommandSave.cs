/*
 * A command that carries only the Save function code, with no payload fields.
 */
namespace AutotuningModule.AtCommand
{
    public class AtCommandSave : AtCommandBase
    {
        public AtCommandSave() : base(FunctionCodes.Save) { }
    }
}
