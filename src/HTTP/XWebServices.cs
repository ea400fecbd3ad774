/*
 * HTTP calls that exchange JSON through Newtonsoft.Json. GETSync blocks and returns the parsed
 * body. XWebServices<T> stores a request's method, URL, body and token in fields and runs the
 * request on a background thread. run sends the request and raises OnRequestCompleted with the
 * parsed T, or with isSuccess false on any exception. Because these fields are shared per
 * instance, one request should finish before Get or Post is called again on the same instance.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Common.HTTP
{
    public class HTTPRequest
    {

        public static T GETSync<T>(string url, string culture =  "en-US")
        {
            try
            {
                using(WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    wc.Headers[HttpRequestHeader.AcceptLanguage] = culture;
                    // Any network or JSON error is swallowed and yields default for T.
                    return JsonConvert.DeserializeObject<T>(wc.DownloadString(url));
                }
               
            }
            catch (Exception)
            {
                return default;
            }     
        }
    }
    public class XWebServices<T>
    {
        private Thread _thread;
        private Method _method;
        private String _url;
        private Object _data;
        private string _token;
        public event EventHandler<RequestCompletedEventArgs> OnRequestCompleted;
        public enum Method
        {
            GET,
            POST,
            PUT,
            DELETE
        }
        private string currentCulture = "en-US";
        public XWebServices(string currentCulture = "en-US") 
        {
            this.currentCulture = currentCulture;    
        }
        public void Get(String url, String token = "")
        {
            _token = token;
            _method = Method.GET;
            _url = url;
            _thread = new Thread(run);
            _thread.Name = "XWebservice Request";
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Runs on the thread started by Get or Post, so OnRequestCompleted handlers run on that
        /// background thread, not on the caller's.
        /// </summary>
        public void run()
        {
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    wc.Headers[HttpRequestHeader.AcceptLanguage] = currentCulture;
                    // No Authorization header is sent for a null or empty token.
                    if (_token != null && _token != "")
                    {
                        wc.Headers[HttpRequestHeader.Authorization] = $"Bearer {_token}";
                    }

                    String data = "";
                    switch (_method)
                    {
                        case Method.GET:
                            data = wc.DownloadString(_url);
                            break;
                        case Method.POST:
                            // UploadString sends the JSON-serialized body with the POST method and
                            // the application/json Content-Type set above.
                            data = wc.UploadString(_url, JsonConvert.SerializeObject(_data));
                            break;
                    }
                    //convert to type T here
                    T responseData = JsonConvert.DeserializeObject<T>(data);
                    OnRequestCompleted?.Invoke(this, new RequestCompletedEventArgs(responseData));
                }
            }
            catch (Exception)
            {
                // Any exception, whether from the network or from deserializing, is reported as a
                // failed result with a default response.
                OnRequestCompleted?.Invoke(this, new RequestCompletedEventArgs());
            }
        }

        public class RequestCompletedEventArgs : EventArgs
        {
            public RequestCompletedEventArgs(T r) 
            {
                response = r;
                // isSuccess is true whenever the body deserialized, even if the parsed value is
                // null.
                isSuccess = true;
            }
            public RequestCompletedEventArgs()
            {
                response = default;
                isSuccess = false;
            }
            public bool isSuccess { set; get; }
            public T response { set; get; }
        }

        public void Post(String url, Object body, String token = "")
        {
            _token = token;
            _method = Method.POST;
            _url = url;
            _data = body;
            _thread = new Thread(run);
            _thread.IsBackground = true;
            _thread.Name = "XWebservice Request";
            _thread.Start();
        }
    }
}
