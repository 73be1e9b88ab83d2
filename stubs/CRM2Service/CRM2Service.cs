// Stand-in for the vendor's CRM2 service, which can't be reached here. It listens on 127.0.0.1
// on the port it is given, serves /CRM2_Service.aspx and records each POST: the Cate from the
// query and the decoded form fields. Run it alone (CRM2Service.exe PORT) or start it in-process.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace CRM2Service
{
    /// <summary>
    /// A background thread started by the constructor serves requests one at a time until Dispose
    /// closes the listener. A POST to the service path is stored under a lock, written to the
    /// console and answered 200 OK, and any other request gets 404. Posts returns a copy taken
    /// under the same lock.
    /// </summary>
    public class Post
    {
        public string Cate;
        public NameValueCollection Fields;
    }

    public class CRM2Service : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Post> posts = new List<Post>();

        public CRM2Service(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>A copy of the posts recorded so far, oldest first.</summary>
        public List<Post> Posts
        {
            get { lock (posts) { return new List<Post>(posts); } }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                string answer = "Not found";
                context.Response.StatusCode = 404;
                if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/CRM2_Service.aspx")
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    var post = new Post { Cate = context.Request.QueryString["Cate"], Fields = HttpUtility.ParseQueryString(body) };
                    lock (posts)
                    {
                        posts.Add(post);
                    }
                    Print(post);
                    answer = "OK";
                    context.Response.StatusCode = 200;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static void Print(Post post)
        {
            var text = new StringBuilder("POST Cate=" + post.Cate + Environment.NewLine);
            foreach (string key in post.Fields.AllKeys)
            {
                text.Append("  " + key + "=" + post.Fields[key] + Environment.NewLine);
            }
            Console.Write(text);
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            using (new CRM2Service(port))
            {
                Console.WriteLine("CRM2 stand-in listening on http://127.0.0.1:" + port + "/CRM2_Service.aspx");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
