/*
 * Holds the names of components to retranslate together with a minimal update interval; both
 * properties are set only by the constructors.
 */
namespace Updater.BusinessRules.SecurityForExchange.BasesDistribution
{
    using System;

    public class ComponentsRetranslationConfiguration
    {
        /// <summary>
        /// Without an interval, MinimalUpdateInterval is TimeSpan.MinValue.
        /// </summary>
        public ComponentsRetranslationConfiguration(string[] componentNames)
            : this(componentNames, TimeSpan.MinValue)
        {
        }

        public ComponentsRetranslationConfiguration(string[] componentNames, TimeSpan minimalUpdateInterval)
        {
            // The array is kept by reference, so later changes the caller makes show through
            // ComponentNames.
            ComponentNames = componentNames;
            MinimalUpdateInterval = minimalUpdateInterval;
        }

        public string[] ComponentNames { get; private set; }

        public TimeSpan MinimalUpdateInterval { get; private set; }
    }
}
