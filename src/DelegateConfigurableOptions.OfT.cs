/*
 * Wraps a configure delegate as an IOptions whose Value is built on first read by running the
 * delegate on a new TOptions. Configure replays the same delegate on another instance, which lets
 * an aggregator from CreateAggregator combine several of these into one options object.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s {
    public sealed class DelegateConfigurableOptions<TOptions> : IOptions<TOptions>, IDelegateConfigurableOptions where TOptions : class, new() {
        private readonly Action<TOptions> configureOptions;
        private readonly Lazy<TOptions> options;
        
        internal DelegateConfigurableOptions(Action<TOptions> configureOptions) {
            ValidationHelper.IsNotNull(configureOptions, "configureOptions");

            this.configureOptions = configureOptions;

            // ExecutionAndPublication runs BuildOptions at most once, even when several threads
            // read Value for the first time together.
            options = new Lazy<TOptions>(BuildOptions, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public TOptions Value {
            get {
                return options.Value;
            }
        }

        /// <summary>
        /// The returned aggregator already holds this instance, so options added to it later are
        /// applied after this delegate.
        /// </summary>
        IDelegateConfigurableOptionsAggregator IDelegateConfigurableOptions.CreateAggregator() {
            var outputAggregator = new DelegateConfigurableOptionsAggregator<TOptions>();
            outputAggregator.Add(this);
            return outputAggregator;
        }

        internal void Configure(TOptions options) {
            ValidationHelper.IsNotNull(options, "options");

            configureOptions(options);
        }

        private TOptions BuildOptions() {
            var outputOptions = new TOptions();
            Configure(outputOptions);
            return outputOptions;
        }
    }
}
