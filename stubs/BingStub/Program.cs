// BingStub: a stand-in for the Bing market sites and the BingDownloader update server, which this
// machine cannot reach. It is the HTTP proxy that the program reaches through http_proxy, so it
// answers for every host: a path ending in .jpg gets a JPEG drawn from the file name, /version.xml
// gets the product list, and anything else gets the home page of the market that the URL names.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace BingStub
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the port (8080 when there is none) and the version that /version.xml lists
        /// (1.0.0.0 when there is none). Runs until it is ended.
        /// </summary>
        static void Main(string[] args)
        {
            Start(args.Length > 0 ? int.Parse(args[0]) : 8080, args.Length > 1 ? args[1] : "1.0.0.0");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering on the port for every host; stop the returned listener to end it.
        /// </summary>
        public static HttpListener Start(int port, string version)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(state => Answer(context, version));
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, string version)
        {
            Uri url = context.Request.Url;
            byte[] body;
            if (url.AbsolutePath.EndsWith(".jpg"))
            {
                context.Response.ContentType = "image/jpeg";
                body = DrawImage(Path.GetFileName(url.AbsolutePath));
            }
            else if (url.AbsolutePath == "/version.xml")
            {
                context.Response.ContentType = "text/xml";
                body = Encoding.UTF8.GetBytes("<PRODUCTS><PRODUCT NAME=\"BingDownloader\" VERSION=\"" + version +
                    "\" DOWNLOADURL=\"http://" + url.Authority + "/BingDownloader.zip\" /></PRODUCTS>");
            }
            else
            {
                // The market code, as BingObject.CountryCode takes it from the market URL.
                string source = url.Query.Length > 0 ? url.Query : url.Host;
                string code = source.Substring(source.Length - 2).ToUpper();
                context.Response.ContentType = "text/html; charset=utf-8";
                body = Encoding.UTF8.GetBytes(HomePage(code));
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// A home page holding the markers that BingObject.GetBingImageFileAndHotHits reads.
        /// </summary>
        private static string HomePage(string code)
        {
            StringBuilder page = new StringBuilder("<html><body><script>");
            page.Append("g_img={url:'\\/az\\/hprichbg\\/rb\\/Daily_" + code + ".jpg'};g_hot={");
            for (int i = 1; i < 5; i++)
            {
                page.Append((i > 1 ? "," : "") + i + ":{0:'Topic " + i + " in ',1:'" + code + "'}");
            }
            page.Append("}};;</script><div>&copy;</div><span>Daily image of market " + code + "</span>");
            for (int i = 1; i < 5; i++)
            {
                page.Append("<a href=\"/search?q=Topic+" + i + "+" + code + "&amp;form=hphot" + i + "\">Topic " + i + "</a>");
            }
            return page.Append("</body></html>").ToString();
        }

        private static readonly object drawing = new object();

        /// <summary>
        /// A 640x360 JPEG in a colour derived from the name, with the name written on it. One at a
        /// time, because libgdiplus crashes on concurrent drawing.
        /// </summary>
        private static byte[] DrawImage(string name)
        {
            int hash = 0;
            foreach (char c in name)
            {
                hash = hash * 31 + c;
            }
            lock (drawing)
            using (Bitmap image = new Bitmap(640, 360))
            using (Graphics graphics = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 24))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(hash & 255, (hash >> 8) & 255, (hash >> 16) & 255));
                graphics.DrawString(name, font, Brushes.White, 20, 20);
                image.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
