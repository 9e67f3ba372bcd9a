/*
 * Checks that each singleton entity type declared in the application configuration has exactly one
 * instance in the entity store being validated, and reports an error through the context when it
 * does not.
 */
using FendaVia.Em2s.Diagnostics;

namespace FendaVia.Em2s.Configuration
{
    public sealed class SingletonEntityConfigurationVersionValidator : IConfigurationVersionValidator
    {
        private readonly ConfigurationApplicationConfiguration configuration;

        public SingletonEntityConfigurationVersionValidator(ConfigurationApplicationConfiguration configuration)
        {
            ValidationHelper.IsNotNull(configuration, nameof(configuration));

            this.configuration = configuration;
        }

        public void Validate(IConfigurationVersionValidationContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));

            foreach (var singletonEntityType in this.configuration.SingletonEntityTypes)
            {
                // Count enumerates every entity of the type; only a count of exactly one passes
                // without an error.
                int count = context.EntityStore.GetAll(singletonEntityType).Count();
                // With zero instances, the message says the singleton is missing and names the
                // type by its display name.
                if (count == 0)
                {
                    context.AddError(new ObjectValidationError(
                        ObjectValidationErrorType.Error,
                        StringHelper.FormatCurrentCulture(
                            ConfigurationUIResources.ConfigurationDoesNotContainSingleton,
                            singletonEntityType.GetDisplayName())));
                }
                else if (count > 1)
                {
                    // Two or more instances, for example a count of 2, produce the
                    // multiple-instance message instead; both cases are reported as Error, not
                    // Warning.
                    context.AddError(new ObjectValidationError(
                        ObjectValidationErrorType.Error,
                        StringHelper.FormatCurrentCulture(
                            ConfigurationUIResources.ConfigurationContainsMultipleInstanceSingleton,
                            singletonEntityType.GetDisplayName())));
                }
            }
        }
    }
}
