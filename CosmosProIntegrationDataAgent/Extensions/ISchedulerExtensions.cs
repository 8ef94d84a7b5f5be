/*
 * Removes every trigger attached to one job in a Quartz scheduler. It collects the keys of that
 * job's triggers and unschedules them all in a single call, which leaves the job itself in place.
 */
using CosmosProIntegrationDataAgent.Jobs;
using Quartz;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CosmosProIntegrationDataAgent.Extensions
{
    public static class ISchedulerExtensions
    {
        public static async Task RemoveAllJobTriggers(this IScheduler scheduler, JobKey jobkey)

        {


            ReadOnlyCollection<TriggerKey> JobTriggerKeys = new ReadOnlyCollection<TriggerKey>(
                (from t in (await scheduler.GetTriggersOfJob(jobkey))
                 select t.Key).ToList());

            await scheduler.UnscheduleJobs(JobTriggerKeys);


        }
    }
}
