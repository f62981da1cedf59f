using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Transactions;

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
                return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = maxMessageSize, MaxBufferSize = maxMessageSize, MaxBufferPoolSize = maxMessageSize, ReaderQuotas = { MaxStringContentLength = maxMessageSize, MaxArrayLength = maxMessageSize } };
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
        private static readonly PropertyInfo MonoCurrentTransaction = WcfObject.IsMono
            ? typeof(Transaction).GetProperty("CurrentInternal", BindingFlags.Static | BindingFlags.NonPublic)
            : null;

        public T Base { get; private set; }

        /// <summary>
        /// Mono's WCF leaves an ambient transaction (or a completed scope) on the thread when it
        /// calls or closes, which later database connections would join; Dispose puts the
        /// thread's transaction back as it was when the object was wrapped.
        /// </summary>
        private readonly object _transaction;

        public WcfObject(T baseObject)
        {
            Base = baseObject;
            _transaction = MonoCurrentTransaction == null ? null : MonoCurrentTransaction.GetValue(null);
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
            finally
            {
                if (MonoCurrentTransaction != null)
                {
                    MonoCurrentTransaction.SetValue(null, _transaction);
                }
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
