/*
 * Checks two pieces of the call infrastructure: PerCallContextLifeTimeManager, which gives one
 * instance per logical call and keeps it per HttpContext within a request, and the WCF helpers.
 * For WCF, it checks the configured service list and timeout, and that ServiceInfo.Close closes
 * only a factory that was not already open.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.WCFEx;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Unity;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Files
{
    /// <summary>
    /// PerCallContextLifeTimeManager with a Unity 5 container, and the WCF service paths of the XML config.
    /// </summary>
    public class CallAndWcfTests
    {
        /// <summary>
        /// An empty class, so instance identity is the only thing compared.
        /// </summary>
        public class CallUnit
        {
        }

        [ServiceContract]
        public interface IEcho
        {
            [OperationContract]
            string Echo(string s);
        }

        [Fact]
        public void PerCallLifetime()
        {
            var container = new UnityContainer();
            container.RegisterType<CallUnit>(new PerCallContextLifeTimeManager());
            // Two resolves within one flow must return the same instance.
            Func<CallUnit> call = () =>
            {
                var a = container.Resolve<CallUnit>();
                Assert.NotNull(a);
                Assert.Same(a, container.Resolve<CallUnit>());
                return a;
            };
            // Each task is a logical call of its own.
            Assert.NotSame(Task.Run(call).Result, Task.Run(call).Result);
            // Within a request the instance is kept in its HttpContext.
            var accessor = ExampleHost.App.Services.GetRequiredService<IHttpContextAccessor>();
            // The HttpContext is set inside each task, so the lifetime manager sees the request's
            // context there.
            Func<HttpContext, CallUnit> request = ctx => { accessor.HttpContext = ctx; return call(); };
            var one = new DefaultHttpContext();
            Assert.Same(Task.Run(() => request(one)).Result, Task.Run(() => request(one)).Result);
            // A different context gets a different instance.
            Assert.NotSame(Task.Run(() => request(one)).Result, Task.Run(() => request(new DefaultHttpContext())).Result);
        }

        [Fact]
        public void WcfPathsAndClose()
        {
            var paths = new WCFPathList();
            Assert.True(paths.IsExists("IEcho"));
            Assert.False(paths.IsExists("INone"));
            Assert.Equal(new TimeSpan(0, 2, 30), FindService.timeout);
            string url = "http://127.0.0.1:5080/echo.svc";
            // Opening a ChannelFactory does not contact the service, so nothing has to listen on
            // this URL.
            var opened = new ChannelFactory<IEcho>(new BasicHttpBinding(), new EndpointAddress(url));
            opened.Open();
            // Close leaves a factory that was already opened untouched; the one created below and
            // never opened ends up Closed.
            new ServiceInfo<IEcho>(opened, url).Close();
            Assert.Equal(CommunicationState.Opened, opened.State);
            var created = new ChannelFactory<IEcho>(new BasicHttpBinding(), new EndpointAddress(url));
            new ServiceInfo<IEcho>(created, url).Close();
            Assert.Equal(CommunicationState.Closed, created.State);
        }
    }
}
