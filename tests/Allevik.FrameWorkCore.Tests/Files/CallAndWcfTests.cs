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
        public class T5Unit
        {
        }

        [ServiceContract]
        public interface IT5Echo
        {
            [OperationContract]
            string Echo(string s);
        }

        [Fact]
        public void PerCallLifetime()
        {
            var container = new UnityContainer();
            container.RegisterType<T5Unit>(new PerCallContextLifeTimeManager());
            Func<T5Unit> call = () =>
            {
                var a = container.Resolve<T5Unit>();
                Assert.NotNull(a);
                Assert.Same(a, container.Resolve<T5Unit>());
                return a;
            };
            // Each task is a logical call of its own.
            Assert.NotSame(Task.Run(call).Result, Task.Run(call).Result);
            // Within a request the instance is kept in its HttpContext.
            var accessor = ExampleHost.App.Services.GetRequiredService<IHttpContextAccessor>();
            Func<HttpContext, T5Unit> request = ctx => { accessor.HttpContext = ctx; return call(); };
            var one = new DefaultHttpContext();
            Assert.Same(Task.Run(() => request(one)).Result, Task.Run(() => request(one)).Result);
            Assert.NotSame(Task.Run(() => request(one)).Result, Task.Run(() => request(new DefaultHttpContext())).Result);
        }

        [Fact]
        public void WcfPathsAndClose()
        {
            var paths = new WCFPathList();
            Assert.True(paths.IsExists("IT5Echo"));
            Assert.False(paths.IsExists("IT5None"));
            Assert.Equal(new TimeSpan(0, 2, 30), FindService.timeout);
            string url = "http://127.0.0.1:5080/t5echo.svc";
            var opened = new ChannelFactory<IT5Echo>(new BasicHttpBinding(), new EndpointAddress(url));
            opened.Open();
            new ServiceInfo<IT5Echo>(opened, url).Close();
            Assert.Equal(CommunicationState.Opened, opened.State);
            var created = new ChannelFactory<IT5Echo>(new BasicHttpBinding(), new EndpointAddress(url));
            new ServiceInfo<IT5Echo>(created, url).Close();
            Assert.Equal(CommunicationState.Closed, created.State);
        }
    }
}
