// Part of the stand-in servers (stubs/OmsServer, stubs/BaiduMap): an HttpListener on a local url that answers each request
// on the thread pool through the stand-in's own Answer.
using System.Net;
using System.Threading;

namespace Allevik.Stubs
{
    public abstract class LocalHttpServer
    {
        private readonly HttpListener listener = new HttpListener();

        protected LocalHttpServer(string baseUrl)
        {
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        protected abstract void Answer(HttpListenerContext context);
    }
}
