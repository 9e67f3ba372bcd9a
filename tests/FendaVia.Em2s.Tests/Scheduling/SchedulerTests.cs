/*
 * Tests the scheduler of a started execution application through the shared site helpers.
 * Module-registered tasks are checked for startup runs, per-second triggers, and whether runs of
 * one task may overlap. Configured task entities are checked to run unless disabled. A manual run
 * is checked against Wait and FindTasks.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Tests.Configuration;
using Xunit;
using static FendaVia.Em2s.Tests.Scheduling.SchedulingSite;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// Tasks run by the scheduler of a started execution application.
    /// </summary>
    [Collection(ConfigurationVersionsCollection.Name)]
    public class SchedulerTests
    {
        /// <summary>
        /// Fires every second with no run at startup. Overlapping runs of the same task are allowed
        /// only when requested.
        /// </summary>
        private static ScheduledTaskOptions EachSecond(bool allowConcurrentExecution = false) =>
            new() { AllowConcurrentExecution = allowConcurrentExecution, RunImmediatelyAfterStartup = false, Triggers = { new ScheduledTaskTrigger(new SecondRecurringPeriod(SecondRecurringPeriodValue.Each1)) } };

        [Fact]
        public void ModuleTasksRunAtTheirTimesImmediatelyOrNotConcurrentlyOrNotAndStopWaitsForThem()
        {
            // single and parallel each run 1.5 s, longer than their one-second period, so a
            // trigger fires while the previous run is still going.
            var (immediate, single, parallel) = (new RecordingWorkflow(), new RecordingWorkflow(TimeSpan.FromSeconds(1.5)), new RecordingWorkflow(TimeSpan.FromSeconds(1.5)));
            // Hourly with a startup run. The test expects immediate to have started only once by
            // the time it stops.
            var hourly = new ScheduledTaskOptions { RunImmediatelyAfterStartup = true, Triggers = { new ScheduledTaskTrigger(new HourRecurringPeriod(HourRecurringPeriodValue.Each1, TimeSpan.Zero)) } };
            using var application = Create(new SchedulingTestModule(context =>
            {
                context.RegisterTask(LocalizableString.FromString("immediate"), immediate, hourly);
                context.RegisterTask(LocalizableString.FromString("single"), single, EachSecond());
                // Registered through a factory that returns the same workflow, so overlapping runs
                // record into one object.
                context.RegisterTask(LocalizableString.FromString("parallel"), _ => parallel, EachSecond(allowConcurrentExecution: true));
            }));

            Start(application);
            // Two starts each show the per-second trigger fired more than once.
            Assert.True(WaitUntil(() => single.Starts.Count >= 2 && parallel.Starts.Count >= 2));
            Stop(application);

            // immediate ran once, single never overlapped itself, and parallel had two runs at
            // once.
            Assert.Equal((1, 1, 2), (immediate.Starts.Count, single.MaxRunning, parallel.MaxRunning));
            // No run is in progress once Stop has returned.
            Assert.Equal((0, 0), (single.Running, parallel.Running));
        }

        [Fact]
        public void TaskEntitiesOfTheConfigurationRunOnTheirTriggersUnlessDisabled()
        {
            var scheduled = new CountingTask { Name = "scheduled", Timeout = TimeSpan.FromMinutes(1), Scheduler = new SchedulerConfiguration { Triggers = { new ScheduledTaskTriggerConfiguration { Period = new SecondRecurringPeriodConfiguration() } } } };
            // disabled has a trigger but Enable is false, so it must not be scheduled.
            var disabled = new CountingTask { Name = "disabled", Timeout = TimeSpan.FromMinutes(1), Scheduler = new SchedulerConfiguration { Enable = false, Triggers = { new ScheduledTaskTriggerConfiguration() } } };
            using var application = Create(new SchedulingTestModule());

            Start(application, scheduled, disabled);
            IScheduler scheduler = application.ExecutionManager.CurrentContext.Scheduler;
            // Read from the application's store by id; the test counts runs on that instance.
            var task = application.ExecutionManager.EntityStore.GetEntity<CountingTask>(scheduled.Id);
            Assert.True(WaitUntil(() => task.Runs >= 2));
            // Distinct collapses repeated definitions of one name. Only "scheduled" may appear,
            // not disabled.
            Assert.Equal(["scheduled"], scheduler.FindTasks(new TaskCriteria()).Select(definition => definition.Name.Value).Distinct());
            Stop(application);
        }

        [Fact]
        public void RunRunsATaskNowThatWaitWaitsForAndFindTasksLists()
        {
            var workflow = new RecordingWorkflow(TimeSpan.FromMilliseconds(200));
            using var application = Create(new SchedulingTestModule());
            Start(application);
            IScheduler scheduler = application.ExecutionManager.CurrentContext.Scheduler;

            ITaskInstance instance = scheduler.Run(LocalizableString.FromString("now"), workflow, new ManualTaskOptions());
            // The manual task is listed among the scheduler's tasks right after Run returns.
            Assert.Contains(instance.Task, scheduler.FindTasks(new TaskCriteria()));
            // Wait must return the same instance whose id it was given.
            Assert.Same(instance, scheduler.Wait(instance.Id, TimeSpan.FromSeconds(10)));

            Assert.Equal((TaskInstanceStatus.Completed, 1), (instance.Status, workflow.Starts.Count));
            Assert.NotEqual(Guid.Empty, instance.Task.UniqueId);
            Stop(application);
        }
    }
}
