/*
 * Builds a DGML diagram of an entity store in which each entity becomes one node and each link
 * shows either containment or a time-series dependency. Build visits every entity, and
 * Visit(IEntityBase) creates each node once, keyed by entity id. The nodes and embeddedEntities
 * maps it fills are what AddComputationContext later uses to find nodes and to mark the containers
 * of marked nodes. The required order is Build, then optionally AddComputationContext, then Save,
 * which writes the graph as indented XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Graphs.Dgml;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
    internal sealed class DgmlEntityStoreGraph
    {
        /// <summary>
        /// Maps each visited entity id to its single DGML node; every later lookup goes through it
        /// and assumes the entity was already visited.
        /// </summary>
        private readonly IDictionary<Guid, DgmlNode> nodes;

        /// <summary>
        /// Maps an embedded entity's id to the id of the entity that contains it, so flags can be
        /// pushed up the containment chain.
        /// </summary>
        private readonly IDictionary<Guid, Guid> embeddedEntities;

        private readonly DgmlDirectedGraph graph;

        private readonly IEntityStore entityStore;

        /// <summary>
        /// The store's dependency graph is cast to the internal interface in the constructor, so a
        /// store whose graph lacks it fails there with InvalidCastException.
        /// </summary>
        private readonly ITimeSeriesDependencyGraphInternal timeSeriesDependencyGraph;

        /// <summary>
        /// Each DgmlProperty below is registered once on the graph in the constructor and reused
        /// for every node or link value of that kind.
        /// </summary>
        private readonly DgmlProperty typeProperty;

        private readonly DgmlProperty nameProperty;

        private readonly DgmlProperty mnemonicProperty;

        private readonly DgmlProperty timeSeriesTypeProperty;

        private readonly DgmlProperty afterDurationProperty;

        private readonly DgmlProperty beforeDurationProperty;

        private readonly DgmlProperty includeBeginningDataSampleProperty;

        private readonly DgmlProperty includeEndingDataSampleProperty;

        private readonly DgmlProperty computeIncompleteLastPeriodProperty;

        private readonly DgmlProperty periodCalendarProperty;

        private readonly DgmlProperty intervalsProperty;

        private readonly DgmlProperty statusProperty;

        private readonly DgmlProperty inputTimeSeriesIntervalProperty;

        private readonly DgmlProperty isOutputTimeSeriesProperty;

        private readonly DgmlProperty computeContextProperty;

        private DgmlEntityStoreGraph(IEntityStore entityStore)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            this.entityStore = entityStore;
            timeSeriesDependencyGraph = (ITimeSeriesDependencyGraphInternal)entityStore.TimeSeriesDependencyGraph;
            nodes = new Dictionary<Guid, DgmlNode>();
            embeddedEntities = new Dictionary<Guid, Guid>();
            graph = new DgmlDirectedGraph();
            typeProperty = graph.Properties.Add("Type", typeof(string), "Type");
            nameProperty = graph.Properties.Add("Name", typeof(string), "Name");
            mnemonicProperty = graph.Properties.Add("Mnemonic", typeof(string), "Mnemonic");
            timeSeriesTypeProperty = graph.Properties.Add("TimeSeriesType", typeof(TimeSeriesType), "TimeSeriesType");
            afterDurationProperty = graph.Properties.Add("AfterDuration", typeof(TimeSpan), "After Duration");
            beforeDurationProperty = graph.Properties.Add("BeforeDuration", typeof(TimeSpan), "Before Duration");
            includeBeginningDataSampleProperty = graph.Properties.Add("IncludeBeginningDataSample", typeof(bool), "Include Beginning Data Sample");
            includeEndingDataSampleProperty = graph.Properties.Add("IncludeEndingDataSample", typeof(bool), "Include Ending Data Sample");
            computeIncompleteLastPeriodProperty = graph.Properties.Add("ComputeIncompleteLastPeriod", typeof(bool), "Compute Incomplete Last Period");
            periodCalendarProperty = graph.Properties.Add("Calendar", typeof(IPeriodicCalendar), "Calendar");
            intervalsProperty = graph.Properties.Add("Intervals", typeof(string), "Intervals");
            statusProperty = graph.Properties.Add("ComputationStatus", typeof(TimeSeriesComputeNodeStatus), "Computation Status");
            inputTimeSeriesIntervalProperty = graph.Properties.Add("InputInterval", typeof(string), "Input interval");
            isOutputTimeSeriesProperty = graph.Properties.Add("IsOutputTimeSeries", typeof(bool), "Is output Time Series");
            computeContextProperty = graph.Properties.Add("ComputationContext", typeof(bool), "Belong to the ComputationContext");
        }

        /// <summary>
        /// Written into the TimeSeriesType node property to tell source series from the two kinds
        /// of computed series.
        /// </summary>
        private enum TimeSeriesType
        {
            Source = 0,
            InstantComputeMethod = 1,
            PeriodicComputeMethod = 2,
        }

        /// <summary>
        /// Visits every entity the store lists; entities reached earlier as embedded instances or
        /// predecessors are already in nodes and are not added again.
        /// </summary>
        public static DgmlEntityStoreGraph Build(IEntityStore entityStore)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            DgmlEntityStoreGraph dgmlEntityStoreGraph = new DgmlEntityStoreGraph(entityStore);
            foreach (EntityBase entity in entityStore.Entities)
            {
                dgmlEntityStoreGraph.Visit(entity);
            }

            return dgmlEntityStoreGraph;
        }

        /// <summary>
        /// Requires Build to have run, because every node is fetched with the nodes indexer and an
        /// unvisited time series throws KeyNotFoundException.
        /// </summary>
        public void AddComputationContext(ComputeManagerContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            foreach (TimeSeriesComputeNode node in context.ComputationGraph.Nodes)
            {
                Visit(node);
            }

            // Any options object that is not input options is cast to
            // OutputTimeSeriesComputeOptions, so any other options type throws
            // InvalidCastException.
            if (context.Options is InputTimeSeriesComputeOptions inputComputeOptions)
            {
                Visit(inputComputeOptions);
            }
            else
            {
                Visit((OutputTimeSeriesComputeOptions)context.Options);
            }
        }

        /// <summary>
        /// XmlWriterSettings leaves CloseOutput at false, so disposing the XmlWriter flushes the
        /// XML but leaves the caller's writer open.
        /// </summary>
        public void Save(TextWriter writer)
        {
            ValidationHelper.IsNotNull(writer, nameof(writer));
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true
            };
            using (XmlWriter xmlWriter = XmlTextWriter.Create(writer, settings))
            {
                DgmlWriter dgmlWriter = new DgmlWriter(xmlWriter);
                dgmlWriter.Write(graph);
            }
        }

        private void Visit(OutputTimeSeriesComputeOptions computeOptions)
        {
            foreach (TimeSeriesBase timeSeries in computeOptions.TimeSeries)
            {
                DgmlNode node = nodes[timeSeries.Id];
                node.Properties.Add(isOutputTimeSeriesProperty, true);
            }
        }

        private void Visit(InputTimeSeriesComputeOptions computeOptions)
        {
            foreach (InputTimeSeriesComputeInterval inputInterval in computeOptions.TimeSeries)
            {
                DgmlNode node = nodes[inputInterval.TimeSeries.Id];
                node.Properties.Add(inputTimeSeriesIntervalProperty, inputInterval.IntervalTime);
            }
        }

        private void Visit(TimeSeriesComputeNode node)
        {
            DgmlNode dgmlNode = nodes[node.TimeSeries.Id];
            // Intervals are joined with "; ", so a node with two intervals shows as "first;
            // second", and an empty interval list gives an empty string.
            string intervals = string.Join("; ", node.IntervalsTime.Select((FiniteIntervalTime interval) => interval.ToString()));
            dgmlNode.Properties.Add(intervalsProperty, intervals);
            dgmlNode.Properties.Add(statusProperty, node.Status);
            SetComputeContextProperty(dgmlNode, node.TimeSeries.Id);
            // Predecessors are flagged as well, so the inputs of a computed series appear in the
            // computation context even when they are not compute nodes themselves.
            foreach (TimeSeriesDependency inputDependency in node.InputDependencies)
            {
                SetComputeContextProperty(nodes[inputDependency.Predecessor.Id], inputDependency.Predecessor.Id);
            }
        }

        /// <summary>
        /// Adds the compute-context flag at most once per node, then walks up the containment
        /// chain. For example, if A contains B and B contains C, marking C also marks B and then A.
        /// Already-flagged nodes are still walked, so every container gets the flag.
        /// </summary>
        private void SetComputeContextProperty(DgmlNode node, Guid entityId)
        {
            if (!node.Properties.Any((DgmlPropertyValue p) => p.Property == computeContextProperty))
            {
                node.Properties.Add(computeContextProperty, true);
            }

            if (embeddedEntities.TryGetValue(entityId, out var value))
            {
                node = nodes[value];
                SetComputeContextProperty(node, value);
            }
        }

        private void Visit(TimeSeriesBase timeSeries, DgmlNode timeSeriesNode)
        {
            // A series with a source is marked as a source and returns early, so it gets no
            // predecessor links.
            if (timeSeries.Source != null)
            {
                timeSeriesNode.Properties.Add(timeSeriesTypeProperty, TimeSeriesType.Source);
                return;
            }
            else if (timeSeries.Configuration.ComputeMethod is PeriodicComputeMethodConfiguration configuration)
            {
                Visit(configuration, timeSeriesNode);
            }
            else
            {
                // Any compute method that is not periodic is cast as instant, so an unknown
                // compute method type throws InvalidCastException.
                Visit((InstantComputeMethodConfiguration)timeSeries.Configuration.ComputeMethod, timeSeriesNode);
            }

            // For each predecessor, Visit returns its existing node or creates it now, links
            // predecessor to dependent, and stores the input window of that dependency on the
            // link.
            IEnumerable<TimeSeriesDependency> enumerable = timeSeriesDependencyGraph.GetPredecessors(timeSeries);
            foreach (TimeSeriesDependency item in enumerable)
            {
                DgmlNode node = Visit(item.Predecessor);
                DgmlLink dgmlLink = graph.Links.Add(node, timeSeriesNode);
                Visit(timeSeries.Configuration.ComputeMethod.GetInputWindow(item.Predecessor), dgmlLink);
            }
        }

        private void Visit(PeriodicComputeMethodConfiguration configuration, DgmlNode timeSeriesNode)
        {
            timeSeriesNode.Properties.Add(timeSeriesTypeProperty, TimeSeriesType.PeriodicComputeMethod);
            timeSeriesNode.Properties.Add(computeIncompleteLastPeriodProperty, configuration.ComputeIncompleteLastPeriod);
            timeSeriesNode.Properties.Add(periodCalendarProperty, configuration.Calendar);
        }

        private void Visit(InstantComputeMethodConfiguration configuration, DgmlNode timeSeriesNode)
        {
            timeSeriesNode.Properties.Add(timeSeriesTypeProperty, TimeSeriesType.InstantComputeMethod);
        }

        private void Visit(ComputeMethodConfigurationInputWindow inputWindow, DgmlLink link)
        {
            link.Properties.Add(afterDurationProperty, inputWindow.AfterDuration);
            link.Properties.Add(beforeDurationProperty, inputWindow.BeforeDuration);
            link.Properties.Add(includeBeginningDataSampleProperty, inputWindow.IncludeBeginningDataSample);
            link.Properties.Add(includeEndingDataSampleProperty, inputWindow.IncludeEndingDataSample);
        }

        /// <summary>
        /// Returns the node for an entity, creating it on first visit. Embedded instances and
        /// time-series predecessors are visited recursively.
        /// </summary>
        private DgmlNode Visit(IEntityBase entity)
        {
            IEnumerable<EmbeddedEntityProperty> embeddedEntities = ObjectHelper.GetEmbeddedEntities(entity, ConfigurationPersistableObjectVisitorContext.Instance);
            if (nodes.TryGetValue(entity.Id, out var value))
            {
                return value;
            }

            value = graph.Nodes.Add(Convert.ToString(entity.Id, CultureInfo.InvariantCulture), entity.Name);
            value.Properties.Add(typeProperty, entity.GetType().FullName);
            value.Properties.Add(nameProperty, entity.Name);
            value.Properties.Add(mnemonicProperty, entity.Mnemonic);
            // The node is recorded before the recursion into embedded entities and predecessors,
            // so a path that leads back to this entity finds it in nodes and stops.
            nodes.Add(entity.Id, value);
            // The group is collapsed whenever any embedded property exists, even if every instance
            // is null and no contains link follows.
            if (embeddedEntities.Count() > 0)
            {
                value.Group = DgmlGroup.Collapsed;
                foreach (EmbeddedEntityProperty item in embeddedEntities.Where((EmbeddedEntityProperty ep) => ep.Instance != null))
                {
                    // Dictionary.Add throws ArgumentException if the same embedded id is recorded
                    // twice, so an embedded instance can be registered under only one container.
                    this.embeddedEntities.Add(item.Instance.Id, entity.Id);
                    DgmlNode target = Visit(item.Instance);
                    DgmlLink dgmlLink = graph.Links.Add(value, target);
                    dgmlLink.Category = graph.ContainsCategory;
                }
            }

            if (entity is TimeSeriesBase timeSeries)
            {
                Visit(timeSeries, value);
            }

            return value;
        }
    }
}
