/*
 * Public entry point for the generic wrapper, whose constructor is internal; it checks the
 * delegate and wraps it.
 */
using System;
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s {
    public static class DelegateConfigurableOptions {
        public static DelegateConfigurableOptions<TOptions> From<TOptions>(Action<TOptions> configureOptions) where TOptions : class, new() {
            ValidationHelper.IsNotNull(configureOptions, "configureOptions");

            return new DelegateConfigurableOptions<TOptions>(configureOptions);
        }
    }
}
