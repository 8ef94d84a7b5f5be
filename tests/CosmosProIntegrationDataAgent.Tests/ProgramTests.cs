/*
 * Checks how the agent host is put together and how a scheduler helper removes triggers, using two
 * Quartz setups. The first test starts the real host from Program.BuildHost with no arguments. It
 * requires exactly one ManageIntegrationDataSchedulersJob, with one simple trigger that repeats
 * every minute forever, and it builds an ExecuteDataIntegrationJob from a DI scope. The second
 * test uses a separate, never-started scheduler to show that RemoveAllJobTriggers clears one job's
 * triggers and leaves another job's triggers alone.
 */
using CosmosProIntegrationDataAgent.Extensions;
using CosmosProIntegrationDataAgent.Jobs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Impl.Triggers;
using Quartz.Logging;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CosmosProIntegrationDataAgent.Tests
{
    public class ProgramTests
    {
        [Fact]
        public async Task HostSchedulesTheManagerEveryMinuteAndComposesTheIntegrationJob()
        {
            using IHost AgentHost = Program.BuildHost(Array.Empty<string>());
            // The host is started before the scheduler is queried so that the jobs its startup
            // registers are in place. The finally block stops it even when an assertion fails.
            await AgentHost.StartAsync();
            try
            {
                var Scheduler = AgentHost.Services.GetRequiredService<IScheduler>();

                var JobKeys = await Scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup());
                // The predicate runs synchronously, so it blocks on GetJobDetail with .Result.
                // Other jobs may exist, but exactly one must have this job type.
                var ManagerKey = Assert.Single(JobKeys, Key => Scheduler.GetJobDetail(Key).Result.JobType == typeof(ManageIntegrationDataSchedulersJob));
                // The job must have exactly one trigger, and it must be a simple interval trigger
                // rather than a cron trigger.
                var Trigger = Assert.IsAssignableFrom<ISimpleTrigger>(Assert.Single(await Scheduler.GetTriggersOfJob(ManagerKey)));
                Assert.Equal(TimeSpan.FromMinutes(1), Trigger.RepeatInterval);
                Assert.Equal(SimpleTriggerImpl.RepeatIndefinitely, Trigger.RepeatCount);

                using var Scope = AgentHost.Services.CreateScope();
                // ActivatorUtilities resolves every constructor dependency from the scoped
                // provider and throws if one is not registered, so a non-null result shows the job
                // can be composed.
                Assert.NotNull(ActivatorUtilities.CreateInstance<ExecuteDataIntegrationJob>(Scope.ServiceProvider));
            }
            finally
            {
                await AgentHost.StopAsync();
            }
        }

        [Fact]
        public async Task RemoveAllJobTriggersLeavesOtherJobsTriggers()
        {
            // Quartz logs through a static provider, which a host stopped by another test left behind.
            LogContext.SetCurrentLogProvider(NullLoggerFactory.Instance);
            // The distinct instance name keeps the factory from returning a scheduler with the
            // same name from its repository, such as the host's.
            var Factory = new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = nameof(RemoveAllJobTriggersLeavesOtherJobsTriggers) });
            // This scheduler is never started, so triggers are stored but never fire, and the cron
            // expression only needs to be valid.
            var Scheduler = await Factory.GetScheduler();
            try
            {
                // StoreDurably lets the job be added before it has any trigger.
                var Target = JobBuilder.Create<ExecuteDataIntegrationJob>().WithIdentity("target").StoreDurably().Build();
                var Other = JobBuilder.Create<ExecuteDataIntegrationJob>().WithIdentity("other").StoreDurably().Build();
                await Scheduler.AddJob(Target, true);
                await Scheduler.AddJob(Other, true);
                // The target job gets two triggers (t1, t2) and the other job gets one (o1).
                foreach (var (Job, Name) in new[] { (Target, "t1"), (Target, "t2"), (Other, "o1") })
                {
                    await Scheduler.ScheduleJob(TriggerBuilder.Create().WithIdentity(Name).ForJob(Job).WithCronSchedule("0 0 * * * ?").Build());
                }

                await Scheduler.RemoveAllJobTriggers(Target.Key);

                Assert.Empty(await Scheduler.GetTriggersOfJob(Target.Key));
                Assert.Equal("o1", Assert.Single(await Scheduler.GetTriggersOfJob(Other.Key)).Key.Name);
            }
            finally
            {
                // Shuts the scheduler down even when an assertion fails.
                await Scheduler.Shutdown();
            }
        }
    }
}
