using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Dorsavan.Constants.Wcf
{
    /// <summary>
    /// Creates the disposable wrappers, and decides the binding and address of the endpoints
    /// between the processes of one computer.
    /// </summary>
    public static class WcfObject
    {
        /// <summary>
        /// Mono's WCF has no named-pipe channels that a client can call, so there the local
        /// endpoints use net.tcp on the loopback address.
        /// </summary>
        public static bool IsMono
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        /// <summary>
        /// The ports of the local endpoints under Mono.
        /// </summary>
        public const int LOG_SERVER_PORT = 26524;
        public const int SUBSCRIPTION_SERVER_PORT = 26525;

        /// <summary>
        /// The binding of the local endpoints, receiving messages of at most maxMessageSize bytes
        /// (the WCF default size unless given), whose strings and arrays may fill the message
        /// (the default reader quota of 8192 characters refused e.g. long stack traces).
        /// </summary>
        public static Binding GetLocalBinding(int maxMessageSize = 65536)
        {
            if (IsMono)
            {
                // Mono's transaction-flow element (transaction flow is off here anyway) leaves an
                // ambient transaction on every thread that opens, calls or closes the channel, which
                // later database connections would join; the binding goes without it.
                var binding = new CustomBinding(new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = maxMessageSize, MaxBufferSize = maxMessageSize, MaxBufferPoolSize = maxMessageSize, ReaderQuotas = { MaxStringContentLength = maxMessageSize, MaxArrayLength = maxMessageSize } });
                binding.Elements.Remove<TransactionFlowBindingElement>();
                return binding;
            }
            return new NetNamedPipeBinding { MaxReceivedMessageSize = maxMessageSize, MaxBufferSize = maxMessageSize, MaxBufferPoolSize = maxMessageSize, ReaderQuotas = { MaxStringContentLength = maxMessageSize, MaxArrayLength = maxMessageSize } };
        }

        /// <summary>
        /// net.pipe://localhost/{path} on Windows, net.tcp://127.0.0.1:{port}/{path} under Mono.
        /// </summary>
        public static Uri GetLocalAddress(string path, int port)
        {
            if (IsMono)
            {
                return new Uri(string.Format("net.tcp://127.0.0.1:{0}/{1}", port, path));
            }
            return new Uri("net.pipe://localhost/" + path);
        }

        public static WcfObject<ServiceHost> GetHost(ServiceHost host)
        {
            return new WcfObject<ServiceHost>(host);
        }

        public static WcfFactory<T> GetFactory<T>(ChannelFactory<T> factory)
        {
            return new WcfFactory<T>(factory);
        }
    }

    /// <summary>
    /// Holds a host, a factory or a channel; Dispose closes it, or aborts it when it is faulted or
    /// the close fails.
    /// </summary>
    public class WcfObject<T> : IDisposable
    {
        public T Base { get; private set; }

        public WcfObject(T baseObject)
        {
            Base = baseObject;
        }

        public void Dispose()
        {
            var communicationObject = Base as ICommunicationObject;
            if (communicationObject == null)
            {
                return;
            }
            try
            {
                if (communicationObject.State == CommunicationState.Faulted)
                {
                    communicationObject.Abort();
                }
                else
                {
                    communicationObject.Close();
                }
            }
            catch (Exception)
            {
                communicationObject.Abort();
            }
        }
    }

    public class WcfFactory<T> : WcfObject<ChannelFactory<T>>
    {
        public WcfFactory(ChannelFactory<T> factory)
            : base(factory)
        {
        }

        public WcfObject<T> CreateChannel()
        {
            return new WcfObject<T>(Base.CreateChannel());
        }
    }
}
