/*
 * Runs HTTPRequest and XWebServices against an HttpListener started on a free loopback port for
 * each test. The Serve loop answers every request with the current answer field and records that
 * request's headers and body, which the assertions read once the call has returned. Requests to a
 * freshly probed port with no listener cover the failure paths, where the helpers return null or
 * report isSuccess false.
 */
using Common.HTTP;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Common.Tests
{
    public class HttpTests : IDisposable
    {
        // Serves one JSON answer to every request on 127.0.0.1 and keeps what the last request sent.
        private readonly HttpListener listener = new HttpListener();
        private readonly string url = $"http://127.0.0.1:{FreePort()}/";
        private string answer = "{}";
        private NameValueCollection headers;
        private string body;

        public HttpTests()
        {
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() => listener.Close();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the system choose a free port; the probe is stopped right away so
            // HttpListener can bind that port.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                var ctx = await listener.GetContextAsync();
                headers = ctx.Request.Headers;
                // The body is read before the response is closed, so headers and body are recorded
                // before the client can see its answer.
                body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// Starts a request on a service built with the vi-VN culture and waits up to 10 seconds
        /// for OnRequestCompleted; TrySetResult keeps a second raise from throwing.
        /// </summary>
        private static XWebServices<T>.RequestCompletedEventArgs Await<T>(Action<XWebServices<T>> start)
        {
            var ws = new XWebServices<T>("vi-VN");
            var done = new TaskCompletionSource<XWebServices<T>.RequestCompletedEventArgs>();
            ws.OnRequestCompleted += (s, e) => done.TrySetResult(e);
            start(ws);
            Assert.True(done.Task.Wait(10000));
            return done.Task.Result;
        }

        [Fact]
        public void GetSyncReadsJsonWithCulture()
        {
            answer = "{\"uid\":7,\"username\":\"bob\",\"token\":\"t\"}";
            // The culture argument is sent as the Accept-Language header.
            LoginInfo info = HTTPRequest.GETSync<LoginInfo>(url + "me", "vi-VN");
            Assert.Equal(7, info.uid);
            Assert.Equal("bob", info.username);
            Assert.Equal("vi-VN", headers["Accept-Language"]);
            // With nothing listening on the new port, GETSync returns null instead of throwing.
            Assert.Null(HTTPRequest.GETSync<LoginInfo>($"http://127.0.0.1:{FreePort()}/"));
        }

        [Fact]
        public void GetAndPostInBackground()
        {
            answer = "{\"gcoins\":42}";
            var got = Await<Wallet>(ws => ws.Get(url + "wallet", "abc"));
            Assert.True(got.isSuccess);
            Assert.Equal(42, got.response.gcoins);
            // The token given to Get goes out as a Bearer Authorization header.
            Assert.Equal("Bearer abc", headers["Authorization"]);
            Assert.Equal("vi-VN", headers["Accept-Language"]);

            got = Await<Wallet>(ws => ws.Post(url + "login", new LoginInfo { username = "bob", password = "pw" }));
            Assert.True(got.isSuccess);
            // Post with no token sends no Authorization header, and its body is the object
            // serialized as JSON.
            Assert.Null(headers["Authorization"]);
            var sent = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginInfo>(body);
            Assert.Equal("bob", sent.username);
            Assert.Equal("pw", sent.password);

            got = Await<Wallet>(ws => ws.Get($"http://127.0.0.1:{FreePort()}/"));
            // A failed connection still raises the event, with isSuccess false and a null
            // response.
            Assert.False(got.isSuccess);
            Assert.Null(got.response);

            // The sleep gives the background request time to fail while the test is still running.
            new XWebServices<Wallet>().Get($"http://127.0.0.1:{FreePort()}/"); // with no handler, must not bring the process down
            Thread.Sleep(500);
        }

        [Fact]
        public void ReadsApiAnswers()
        {
            answer = "{\"code\":401,\"msg\":\"Unauthorized\"}";
            // The numeric code in the JSON maps onto ERROR_CODE: 401 to UNAUTHORIZED, 0 to OK.
            Assert.Equal(ERROR_CODE.UNAUTHORIZED, HTTPRequest.GETSync<APIResponse>(url).code);
            answer = "{\"code\":0,\"msg\":\"OK\",\"data\":{\"uid\":3,\"email\":\"a@b.c\"}}";
            var ok = HTTPRequest.GETSync<BaseAPIResponse<LoginInfo>>(url);
            Assert.Equal(ERROR_CODE.OK, ok.code);
            Assert.Equal("a@b.c", ok.data.email);
            Assert.Equal(ERROR_CODE.OK, APIResponse.Ok.code);
            Assert.Equal(ERROR_CODE.UNAUTHORIZED, APIResponse.Unauthorized.code);
        }
    }
}
