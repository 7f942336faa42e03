/*
 * Builds a typed WCF client channel from a named endpoint in the application's configuration and
 * stamps each outgoing request with a ContextoData header. The constructor takes the header
 * namespace from T's ServiceContract attribute and attaches a private endpoint behavior before
 * creating the channel. That behavior registers itself as the client message inspector that adds
 * the header. The value is fixed when the wrapper is built, so one wrapper serves one context.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel on a client endpoint of the program's configuration file. Every message of
    /// the channel carries contextoData as the header ContextoData in the contract's namespace.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string endpointConfigurationName, string contextoData)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(endpointConfigurationName);
            // T must carry ServiceContractAttribute; without it contrato is null and reading
            // Namespace throws NullReferenceException.
            ServiceContractAttribute contrato =
                (ServiceContractAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ServiceContractAttribute));
            // This has to come before CreateChannel, because the factory applies its endpoint
            // behaviors when it opens to build the channel.
            factory.Endpoint.Behaviors.Add(new ContextoData(contrato.Namespace, contextoData));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }

        /// <summary>
        /// Adds the ContextoData header to each request of the endpoint.
        /// </summary>
        private class ContextoData : IEndpointBehavior, IClientMessageInspector
        {
            private string ns;
            private string valor;

            public ContextoData(string ns, string valor)
            {
                this.ns = ns;
                this.valor = valor;
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                // Runs for every outgoing request, not only the first. Returning null passes no
                // correlation state to AfterReceiveReply.
                request.Headers.Add(MessageHeader.CreateHeader("ContextoData", ns, valor));
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }
    }
}
