using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using BindingFlags = System.Reflection.BindingFlags;
using ExpressionType = System.Linq.Expressions.ExpressionType;
using IOperationBehavior = System.ServiceModel.Description.IOperationBehavior;
using MethodInfo = System.Reflection.MethodInfo;
using Timeout = System.Threading.Timeout;

namespace Allevik.FrameWorkCore.WCFEx
{
    /// <summary>
    /// Wraps a channel factory and its address; Close hands an open factory back through
    /// FindService.Release and disposes any other.
    /// </summary>
    public class ServiceInfo<T> : IServiceInfo, IDisposable
    {
        private readonly ChannelFactory _channerFactory;
        internal readonly string wcfUrl;

        public ServiceInfo(ChannelFactory factory, string _wcfUrl)
        {
            _channerFactory = factory;
            wcfUrl = _wcfUrl;
        }

        public T t { get; set; }

        public void Dispose()
        {
            // Disposing closes (or, if faulted, aborts) the factory outright and does not return it for reuse.
            if (_channerFactory.State == CommunicationState.Faulted)
                _channerFactory.Abort();
            else
                _channerFactory.Close();
        }

        public void Close()
        {
            // Only a factory still in the Opened state is worth handing back; a faulted or closed
            // one is disposed instead.
            if (_channerFactory.State == CommunicationState.Opened)
                FindService.Release(this, wcfUrl);
            else
                Dispose();
        }
    }
}
