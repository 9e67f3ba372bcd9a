namespace FendaVia.Em2s
{
    /// <summary>
    /// A registered web service: the factory of the service with the factory of its host.
    /// </summary>
    public sealed class WebServiceDescription
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceDescription"/> class.
        /// </summary>
        /// <param name="factory">The factory of the web service.</param>
        /// <param name="hostFactory">The factory of the host that opens the web service.</param>
        public WebServiceDescription(IWebServiceFactory factory, IWebServiceHostFactory hostFactory)
        {
            ValidationHelper.IsNotNull(factory, nameof(factory));
            ValidationHelper.IsNotNull(hostFactory, nameof(hostFactory));

            Factory = factory;
            HostFactory = hostFactory;
        }

        /// <summary>
        /// Gets the factory of the web service.
        /// </summary>
        public IWebServiceFactory Factory { get; }

        /// <summary>
        /// Gets the factory of the host that opens the web service.
        /// </summary>
        public IWebServiceHostFactory HostFactory { get; }
    }
}
