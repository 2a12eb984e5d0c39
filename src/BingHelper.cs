using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Drawing;
using System.Threading;

namespace BingDownloader
{
    /// <summary>
    /// The bing helper class. This class contains a set of best attempt methods to parse the bing site and retreive
    /// the images and the image URLs
    /// </summary>
    static class BingHelper
    {
        /// <summary>
        /// This delegate can be set by the client (in this case the form)
        /// </summary>
        public static BingObjectFoundDelegate ObjectFound;

        private static Thread bingFileURLGetterThread;
        private static bool stopRequested ;

        private static List<BingObject> bingObjects;

        // we need this to build a valid bing image URL
        internal static string bing;
        /// <summary>
        /// Gets the count of available bing images
        /// </summary>
        public static int BingImagesCount
        {
            get { return bingObjects.Count; }
        }

        /// <summary>
        /// List order fixes the indices used by GetBingObject. Each URL must end in its two-letter
        /// code for CountryCode.
        /// </summary>
        static BingHelper()
        {
            stopRequested = false;
            bingObjects = new List<BingObject>();
            bing = "http://www.bing.com/";
            bingObjects.Add(new BingObject("United States", "http://www.bing.com/?mkt=en-US"));
            bingObjects.Add(new BingObject("Singapore (International)", "http://www.bing.com.sg"));
            bingObjects.Add(new BingObject("Japan (日本)", "http://www.bing.co.jp"));
            bingObjects.Add(new BingObject("United Kingdom", "http://www.bing.co.uk"));
            bingObjects.Add(new BingObject("Canada", "http://www.bing.com/?mkt=en-CA"));
            bingObjects.Add(new BingObject("China (中国)", "http://www.bing.com.cn"));
            bingObjects.Add(new BingObject("Germany (Deutschland)", "http://www.bing.com/?cc=de"));
        }

        /// <summary>
        /// Returns a web page as string
        /// </summary>
        /// <param name="query">The query to be executed, hit.com for example</param>
        /// <returns>A stream of results in text</returns>
        internal static string RetrieveWebPageAsString(string query)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(query);
            request.Proxy = WebRequest.GetSystemWebProxy();
            request.Proxy.Credentials = CredentialCache.DefaultCredentials;

            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {
               // Every failure is replaced by this one message, including HTTP error statuses,
               // which GetResponse raises as WebException. The original exception is dropped.
               throw new ApplicationException("Internet Access is not available or your computer is behind a firewall!");
            }

            string result = string.Empty;
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                result = reader.ReadToEnd();
            }

            return result;
        }

        /// <summary>
        /// Returns a bitmap object downloaded from the given location
        /// </summary>
        /// <param name="query">The image URL to be downloaded</param>
        /// <returns>The downloaded bitmap</returns>
        internal static Bitmap RetriveBitmapAtLocation(string query)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(query);
            request.Proxy = WebRequest.GetSystemWebProxy();
            request.Proxy.Credentials = CredentialCache.DefaultCredentials;

            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {
                throw new ApplicationException("Internet Access is not available or your computer is behind a firewall!");
            }

            // GDI+ needs the source stream for the lifetime of a Bitmap built from it, so the image
            // is copied to memory and the response is closed, which frees its connection.
            MemoryStream imageStream = new MemoryStream();
            using (Stream responseStream = response.GetResponseStream())
            {
                responseStream.CopyTo(imageStream);
            }
            return new Bitmap(imageStream);
        }
        /// <summary>
        /// Stops the downloading of files thread
        /// </summary>
        public static void StopGettingBingImages()
        {
            // The flag is checked only between steps. A page parse or image download that is
            // already running still completes, and a stopped image is not reported.
            stopRequested = true;
        }
        /// <summary>
        /// Begins the process of downloading the images of all countries
        /// </summary>
        public static void BeginGettingBingImages()
        {
            // These are foreground threads, so the process keeps running until they finish, even
            // after the main form closes.
            bingFileURLGetterThread = new Thread(GetBingImageURLs);
            bingFileURLGetterThread.Start();

        }
        /// <summary>
        /// A thread to get the URLs of the bing image files
        /// </summary>
        private static void GetBingImageURLs()
        {
            // get these synchronously
            foreach (BingObject bo in bingObjects)
            {
                // Pages are parsed one after another on this thread. A market whose page can't be
                // had or read is skipped, so an exception here does not end the process.
                try
                {
                    bo.GetBingImageFileAndHotHits();
                }
                catch (Exception)
                {
                    if (stopRequested)
                    {
                        return;
                    }
                    continue;
                }
                if (stopRequested)
                {
                    return;
                }

                // get images asynchronously
                Thread imageGrabber = new Thread(GetBingImage);
                imageGrabber.Start(bo);
            }
        }

        private static void GetBingImage(object objParameter)
        {
            BingObject bo = objParameter as BingObject;
            try
            {
                bo.DownloadImage();
            }
            catch (Exception)
            {
                // An image that can't be had or read is not reported.
                return;
            }
            if (stopRequested)
            {
                return;
            }

            // Called on an image thread, not the UI thread, so a form handler must marshal to the
            // UI itself. It must be set before BeginGettingBingImages, because a null delegate
            // throws here. Calls arrive in the order downloads finish, not in list order.
            ObjectFound(bo);
        }

        /// <summary>
        /// index is zero-based, in constructor order. An out-of-range value throws.
        /// </summary>
        public static BingObject GetBingObject(int index)
        {
            return bingObjects[index];
        }

        public delegate void BingObjectFoundDelegate(BingObject bo);
    }
}
