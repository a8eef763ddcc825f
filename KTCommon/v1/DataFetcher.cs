/*
 * Each public Get or Post goes through Send. Send raises OnProcessing(true), fetches the reply
 * text with HttpWebRequest, reads it as an answer whose Data has the caller's type, raises
 * OnResponse, returns that Data and finally raises OnProcessing(false). Any failure on the way,
 * such as a refused connection, an HTTP error status, bad JSON or an empty reply, becomes an Error
 * answer carrying the exception's message, so callers get default(T) rather than an exception.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

using Newtonsoft.Json;

namespace KTCommon.v1
{
    /// <summary>
    /// Sends the screens' requests to the warehouse server at the ServerUrl setting, one at a
    /// time and synchronously. Every answer is {"OperationResult", "Message", "Data"}.
    /// </summary>
    public class DataFetcher
    {
        public delegate void OnResponseEventHandler(ResultInfo resultInfo);

        public delegate void OnProcessingHandler(bool processing);

        public event OnResponseEventHandler OnResponse;

        public event OnProcessingHandler OnProcessing;

        /// <summary>
        /// Read once per instance; a missing setting leaves null, and null + url is the bare
        /// relative url, which WebRequest.Create rejects inside Send's try.
        /// </summary>
        private readonly string serverUrl = ConfigurationManager.AppSettings["ServerUrl"];

        public bool Processing { get; private set; }

        public T Get<T>(string url)
        {
            return this.Send<T>("GET", url, null);
        }

        public void Post(string url)
        {
            this.Send<object>("POST", url, null);
        }

        public void Post(string url, string json)
        {
            this.Send<object>("POST", url, json);
        }

        public T Post<T>(string url, string json)
        {
            return this.Send<T>("POST", url, json);
        }

        private class Answer<T> : ResultInfo
        {
            /// <summary>
            /// Filled from the reply's "Data" field; it stays default(T) when that field is absent
            /// or null.
            /// </summary>
            public T Data { get; set; }
        }

        private T Send<T>(string method, string url, string json)
        {
            this.SetProcessing(true);
            try
            {
                Answer<T> answer;
                try
                {
                    answer = JsonConvert.DeserializeObject<Answer<T>>(this.Request(method, url, json));
                    if (answer == null)
                    {
                        throw new InvalidDataException("Пустой ответ сервера");
                    }
                }
                catch (Exception ex)
                {
                    answer = new Answer<T> { OperationResult = OperationResult.Error, Message = ex.Message };
                }

                if (this.OnResponse != null)
                {
                    // Raised for failures and server answers alike; listeners tell them apart by
                    // OperationResult.
                    this.OnResponse(answer);
                }
                // Server answers such as NotFound still return whatever Data came with them.
                return answer.Data;
            }
            finally
            {
                this.SetProcessing(false);
            }
        }

        private string Request(string method, string url, string json)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.serverUrl + url);
            request.Method = method;
            if (method == "POST")
            {
                // A Post without JSON sends an empty body; ContentLength has to be set before the
                // request stream is opened.
                byte[] body = Encoding.UTF8.GetBytes(json ?? string.Empty);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private void SetProcessing(bool processing)
        {
            this.Processing = processing;
            if (this.OnProcessing != null)
            {
                this.OnProcessing(processing);
            }
        }
    }
}
