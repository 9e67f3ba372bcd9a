namespace FendaVia.Em2s.Execution
{
    using System.CodeDom.Compiler;


    /// <summary>
    ///   Localized resources for the <see cref="ComputeManager"/> class.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal class ComputeManagerUIResources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ComputeManagerUIResources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Em2s.Execution.ComputeManager.ComputeManagerUIResources", typeof(ComputeManagerUIResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string that represents the UI tips displayed in
        ///   the compute graph.
        /// </summary>
        internal static string ReportProgressOperations
        {
            get
            {
                return ResourceManager.GetString("ReportProgressOperations", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string that represents the Canceled computation
        ///   status.
        /// </summary>
        internal static string TimeSeriesComputeNodeStatusCanceled
        {
            get
            {
                return ResourceManager.GetString("TimeSeriesComputeNodeStatusCanceled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string that represents the Completed computation
        ///   status.
        /// </summary>
        internal static string TimeSeriesComputeNodeStatusCompleted
        {
            get
            {
                return ResourceManager.GetString("TimeSeriesComputeNodeStatusCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string that represents the Computing computation
        ///   status.
        /// </summary>
        internal static string TimeSeriesComputeNodeStatusComputing
        {
            get
            {
                return ResourceManager.GetString("TimeSeriesComputeNodeStatusComputing", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string that represents the Faulted computation
        ///   status.
        /// </summary>
        internal static string TimeSeriesComputeNodeStatusFaulted
        {
            get
            {
                return ResourceManager.GetString("TimeSeriesComputeNodeStatusFaulted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string that represents the Ignored computation
        ///   status.
        /// </summary>
        internal static string TimeSeriesComputeNodeStatusIgnored
        {
            get
            {
                return ResourceManager.GetString("TimeSeriesComputeNodeStatusIgnored", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string that represents the Waiting computation
        ///   status.
        /// </summary>
        internal static string TimeSeriesComputeNodeStatusWaiting
        {
            get
            {
                return ResourceManager.GetString("TimeSeriesComputeNodeStatusWaiting", resourceCulture);
            }
        }
    }
}
