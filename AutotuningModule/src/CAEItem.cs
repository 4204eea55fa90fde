/*
 * Command/actual/error samples for one quantity, plus a flattened record that pairs a position
 * sample and a speed sample for plotting.
 */
namespace AutotuningModule
{
    public struct CAEItem
    {
        public int Command { get; set; }

        public int Actual { get; set; }

        public int Error { get; set; }

        /// <summary>
        /// Error is derived as command minus actual, so 100 and 97 give 3.
        /// </summary>
        public CAEItem(int command, int actual)
        {
            Command = command;
            Actual = actual;
            Error = command - actual;
        }

        /// <summary>
        /// The error is taken as given and is not checked against command minus actual.
        /// </summary>
        public CAEItem(int command, int actual, int error)
        {
            Command = command;
            Actual = actual;
            Error = error;
        }
    }

    public struct CAEGraphItem
    {
        public int Index { get; set; }

        public double Argument { get; set; }

        public int PositionCmd { get; set; }

        public int PositionAct { get; set; }

        public int PositionErr { get; set; }

        public int SpeedCmd { get; set; }

        public int SpeedAct { get; set; }

        public int SpeedErr { get; set; }

        /// <summary>
        /// Index and Argument are set to 0; the other constructor supplies them, for example to
        /// place the point on a graph axis.
        /// </summary>
        public CAEGraphItem(CAEItem position, CAEItem speed)
        {
            Index = 0;

            Argument = 0;

            PositionCmd = position.Command;
            PositionAct = position.Actual;
            PositionErr = position.Error;

            SpeedCmd = speed.Command;
            SpeedAct = speed.Actual;
            SpeedErr = speed.Error;
        }

        public CAEGraphItem(
            int index,
            double argument,
            CAEItem position,
            CAEItem speed)
        {
            Index = index;

            Argument = argument;

            PositionCmd = position.Command;
            PositionAct = position.Actual;
            PositionErr = position.Error;

            SpeedCmd = speed.Command;
            SpeedAct = speed.Actual;
            SpeedErr = speed.Error;
        }
    }
}
