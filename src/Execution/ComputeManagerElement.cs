using System.Configuration;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Configuration options for the Compute Manager.
/// </summary>
public sealed class ComputeManagerElement : ConfigurationElement
{
    /// <summary>
    /// Name of the<see cref="DgmlDumpDirectory"/> property.
    /// </summary>
    public const string DgmlDumpDirectoryAttributeName = "dgmlDumpDirectory";

    /// <summary>
    /// Name of the <see cref="MaxDegreeOfParallelism"/> property.
    /// </summary>
    public const string MaxDegreeOfParallelismAttributeName = "maxDegreeOfParallelism";

    /// <summary>
    /// Initializes a new instance of the <see cref="ComputeManagerElement"/> class.
    /// </summary>
    public ComputeManagerElement()
        : base()
    {
    }

    /// <summary>
    /// Gets or sets the output directory when a <see cref="ComputationGraph"/> of a given <see cref="ComputeOptions"/> is dumped to a DGML file.
    /// </summary>
    [ConfigurationProperty(DgmlDumpDirectoryAttributeName)]
    public string DgmlDumpDirectory
    {
        get
        {
            return (string)this[DgmlDumpDirectoryAttributeName];
        }

        set
        {
            this[DgmlDumpDirectoryAttributeName] = value;
        }
    }

    /// <summary>
    /// Gets or sets the maximum degree of parallelism.
    /// </summary>
    [ConfigurationProperty(MaxDegreeOfParallelismAttributeName)]
    public int? MaxDegreeOfParallelism
    {
        get
        {
            // A missing attribute yields null, and the callers then fall back to a default degree
            // of parallelism.
            return (int?)this[MaxDegreeOfParallelismAttributeName];
        }

        set
        {
            this[MaxDegreeOfParallelismAttributeName] = value;
        }
    }
}
