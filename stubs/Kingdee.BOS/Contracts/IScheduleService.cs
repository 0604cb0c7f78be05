// Stand-in for the Kingdee BOS platform: a service that the scheduler runs on a schedule.
using Kingdee.BOS.Core;

namespace Kingdee.BOS.Contracts
{
    public interface IScheduleService
    {
        void Run(Context ctx, Schedule schedule);
    }
}
