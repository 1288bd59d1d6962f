// Stand-in for the forum sites Kanba reads (百度贴吧 tieba.baidu.com, 天涯 www.tianya.cn,
// 猫扑 dzh.mop.com), which can't be reached here. A small HTTP proxy-style server on 127.0.0.1:
// point the program at it with http_proxy=http://127.0.0.1:PORT. It renders list and topic
// pages from forums.json, computing pages and paging links per request; anything else is 404.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ForumServer
{
    public class Server
    {
        private static ForumData _data;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8631;
            port = Start(port);
            Console.WriteLine("论坛替身已启动: http_proxy=http://127.0.0.1:{0}", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 在 127.0.0.1 上启动，port 为 0 时由系统选端口；返回端口
        /// </summary>
        public static int Start(int port)
        {
            _data = ForumData.Load(Path.Combine(AppContext.BaseDirectory, "forums.json"));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(new ParameterizedThreadStart(acceptLoop));
            thread.IsBackground = true;
            thread.Start(listener);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void acceptLoop(object obj)
        {
            TcpListener listener = (TcpListener)obj;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(new WaitCallback(handle), client);
            }
        }

        private static void handle(object obj)
        {
            using (TcpClient client = (TcpClient)obj)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                // The method in the request line is never checked, so every method, HEAD included,
                // gets the same full reply, unlike a standard HTTP server, which sends no body for
                // HEAD.
                string[] requestLine = reader.ReadLine().Split(' ');
                string host = null;
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) host = line.Substring(5).Trim();
                }

                // 经代理的请求是绝对地址，直接请求时用 Host 头
                Uri uri = requestLine[1].StartsWith("http://") ? new Uri(requestLine[1]) : new Uri("http://" + host + requestLine[1]);
                string page = route(uri);

                byte[] body = Encoding.UTF8.GetBytes(page == null ? "Not Found" : page);
                string head = string.Format("HTTP/1.1 {0}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                    page == null ? "404 Not Found" : "200 OK", body.Length);
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// 按站点生成页面，没有该页时为 null
        /// </summary>
        private static string route(Uri uri)
        {
            switch (uri.Host)
            {
                case "tieba.baidu.com":
                    return BaiduPages.Render(_data, uri);
                case "www.tianya.cn":
                    return TianYaPages.Render(_data, uri);
                case "dzh.mop.com":
                    return MopPages.Render(_data, uri);
                default:
                    // Every other host gets a 404 here, where a real proxy would forward the
                    // request.
                    return null;
            }
        }
    }
}
