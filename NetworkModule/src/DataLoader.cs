/*
 * Adapts a DoWork handler for DataLoadingManager: WorkLoading runs the wrapped handler, or sets
 * the result to false when none was given.
 */
using System.ComponentModel;

namespace NetworkModule
{
    public class DataLoader
    {
        public DataLoader(DoWorkEventHandler work)
        {
            workTask = work;
	}

	public void WorkLoading(object sender, DoWorkEventArgs e)
	{
            if(workTask==null)
            {
                e.Result = false;
                return;
            }
            workTask(sender, e);
		}

        private event DoWorkEventHandler	workTask;
	}
}
