/*
 * Holds a time interval to compute and pushes each change to the intervals derived from it. A root
 * node is built from a fixed interval. CreateDependency asks an IComputeIntervalTimeDependency for
 * the output interval it implies and, if there is one, adds a follower node. Update and Merge
 * change the interval and then recompute every follower from it, which recurses down the chain of
 * followers.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Execution;

internal sealed class ComputeIntervalTime
{
    /// <summary>
    /// Nodes created by CreateDependency or taken over from another node by Merge; each one is
    /// recomputed whenever this interval changes.
    /// </summary>
    private readonly IList<ComputeIntervalTime> followingDependencies;
    private readonly object intervalTimeLock;
    /// <summary>
    /// Null for a root node; set for followers, which use it to turn the preceding interval into
    /// their own.
    /// </summary>
    private readonly IComputeIntervalTimeDependency dependency;
    private FiniteIntervalTime intervalTime;

    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public ComputeIntervalTime(FiniteIntervalTime intervalTime)
        : this((IComputeIntervalTimeDependency)null)
    {
        ValidationHelper.IsNotNull(intervalTime, nameof(intervalTime));

        this.intervalTime = intervalTime;
    }

    /// <summary>
    /// Leaves the interval unset; CreateDependency fills it through Update right after
    /// construction.
    /// </summary>
    private ComputeIntervalTime(IComputeIntervalTimeDependency dependency)
    {
        this.dependency = dependency;

        this.followingDependencies = new List<ComputeIntervalTime>();
        this.intervalTimeLock = new object();
    }

    public DateTime Start
    {
        get
        {
            return this.intervalTime.Start;
        }
    }

    public DateTime End
    {
        get
        {
            return this.intervalTime.End;
        }
    }

    internal FiniteIntervalTime IntervalTime
    {
        get
        {
            return this.intervalTime;
        }
    }

    public void Update(FiniteIntervalTime intervalTime)
    {
        ValidationHelper.IsNotNull(intervalTime, nameof(intervalTime));

        lock (this.intervalTimeLock)
        {
            // The lock covers the propagation too, so another Update on this node waits until the
            // followers have been recomputed from this interval.
            this.intervalTime = intervalTime;
            this.UpdateFollowingDependencies();
        }
    }

    public void Merge(ComputeIntervalTime intervalTime)
    {
        ValidationHelper.IsNotNull(intervalTime, nameof(intervalTime));

        // The other node's followers are taken over before the merge, so the recomputation below
        // reaches them as well.
        this.followingDependencies.AddRange(intervalTime.followingDependencies);

        this.intervalTime = FiniteIntervalTime.Merge(this.intervalTime, intervalTime.intervalTime);
        this.UpdateFollowingDependencies();
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Argument verification is done by the FiniteIntervalTime class.")]
    public ComputeIntervalTime CreateDependency(IComputeIntervalTimeDependency dependency)
    {
        ValidationHelper.IsNotNull(dependency, nameof(dependency));

        // The dependency works out its output interval from this one; null means there is nothing
        // to compute, and no follower is created.
        FiniteIntervalTime dependencyIntervalTime = dependency.GetOutputIntervalTime(this);
        if (dependencyIntervalTime == null)
        {
            return null;
        }

        ComputeIntervalTime dependencyComputeIntervalTime = new(dependency);
        dependencyComputeIntervalTime.Update(dependencyIntervalTime);

        this.followingDependencies.Add(dependencyComputeIntervalTime);

        return dependencyComputeIntervalTime;
    }

    public override string ToString()
    {
        return this.intervalTime.ToString();
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Argument verification is done by the  IComputeIntervalTimeDependency interface.")]
    private void UpdateFromDependency(ComputeIntervalTime dependencyInterval)
    {
        FiniteIntervalTime outputIntervalTime = this.dependency.GetOutputIntervalTime(dependencyInterval);
        // A null output interval means the dependency has nothing to compute, so nothing is updated.
        if (outputIntervalTime == null)
        {
            return;
        }

        this.Update(outputIntervalTime);
    }

    private void UpdateFollowingDependencies()
    {
        foreach (ComputeIntervalTime dependency in this.followingDependencies)
        {
            dependency.UpdateFromDependency(this);
        }
    }
}
