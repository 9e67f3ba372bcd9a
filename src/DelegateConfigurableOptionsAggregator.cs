/*
 * Merges several delegate-configured options of one TOptions into a single IOptions. Each added
 * source's delegate runs in insertion order on one new TOptions, so a later delegate overwrites
 * values set by an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s {
    internal sealed class DelegateConfigurableOptionsAggregator<TOptions> : IOptions<TOptions>, IDelegateConfigurableOptionsAggregator where TOptions : class, new() {
        private readonly IList<DelegateConfigurableOptions<TOptions>> configurableDelegates;
        private readonly Lazy<TOptions> options;

        public DelegateConfigurableOptionsAggregator() {
            configurableDelegates = new List<DelegateConfigurableOptions<TOptions>>();
            // Value is built once, so sources added after the first read of Value are not applied
            // to it.
            options = new Lazy<TOptions>(BuildOptions, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public TOptions Value {
            get {
                return options.Value;
            }
        }

        public void Add(IDelegateConfigurableOptions configurableDelegate) {
            ValidationHelper.IsNotNull(configurableDelegate, "configurableDelegate");
            
            // The explicit cast throws InvalidCastException for any IDelegateConfigurableOptions
            // that is not a DelegateConfigurableOptions of this same TOptions.
            configurableDelegates.Add((DelegateConfigurableOptions<TOptions>) configurableDelegate);
        }

        private TOptions BuildOptions() {
            var outputOptions = new TOptions();

            foreach (var delegateConfigurableOption in configurableDelegates) {
                delegateConfigurableOption.Configure(outputOptions);
            }
            return outputOptions;
        }
    }
}
