using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace OSD.PluginBase
{
    /// <summary>
    /// The web client of a download: one request at a time, with the cookies kept between them.
    /// </summary>
    public class WebDownload
    {
        private readonly CookieContainer cookieContainer = new CookieContainer();
        private readonly NameValueCollection queryString = new NameValueCollection();
        private HttpWebRequest request;
        private HttpWebResponse response;

        public String Url;
        public MethodType Method;
        public String Referer;
        /// <summary>
        /// The offset to resume from, sent as a Range header when above 0.
        /// </summary>
        public long AddRange;

        public CookieContainer CookieContainer
        {
            get { return cookieContainer; }
        }

        /// <summary>
        /// The form fields of a POST.
        /// </summary>
        public NameValueCollection QueryString
        {
            get { return queryString; }
        }

        public HttpWebResponse Response
        {
            get { return response; }
        }

        public String ResponseText
        {
            get
            {
                using (StreamReader reader = new StreamReader(ResponseStream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        public Stream ResponseStream
        {
            get { return response.GetResponseStream(); }
        }

        public void Clear()
        {
            // a request still waiting for its answer is aborted, so that it frees its connection
            if (response != null)
                response.Close();
            else if (request != null)
                request.Abort();
            request = null;
            response = null;
            Url = null;
            Method = MethodType.Get;
            Referer = null;
            AddRange = 0;
            queryString.Clear();
        }

        public void Send()
        {
            request = (HttpWebRequest)WebRequest.Create(Url);
            request.CookieContainer = cookieContainer;
            request.Referer = Referer;
            if (AddRange > 0)
                request.AddRange(AddRange);
            if (Method == MethodType.Post)
            {
                StringBuilder form = new StringBuilder();
                foreach (String key in queryString)
                    form.AppendFormat("{0}{1}={2}", form.Length > 0 ? "&" : "", Uri.EscapeDataString(key), Uri.EscapeDataString(queryString[key]));
                byte[] body = Encoding.ASCII.GetBytes(form.ToString());
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            response = (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Saves the response into the file: appended when the server sent the asked range (206),
        /// else written anew.
        /// </summary>
        public void SaveToFile(String path, SaveToFileProgressChangedEventHandler progress)
        {
            bool partial = response.StatusCode == HttpStatusCode.PartialContent;
            long received = partial ? AddRange : 0;
            long total = received + response.ContentLength;
            byte[] buffer = new byte[8192];
            using (Stream input = ResponseStream)
            using (FileStream output = new FileStream(path, partial ? FileMode.Append : FileMode.Create))
            {
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, count);
                    received += count;
                    progress(this, new SaveToFileProgressChangedEventArgs(received, total));
                }
            }
        }
    }
}
