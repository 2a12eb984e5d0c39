using System;
using System.Collections.Generic;
using System.Drawing;

namespace BingDownloader
{
    /// <summary>
    /// An object to hold all the properties we need from and for a bing web site and image
    /// </summary>
    public class BingObject
    {
        private string _countryName;
        private string _downloadURL;

        private string _bingImageURL;
        private List<string> _hotURLs;
        private List<string> _hotDescriptions;
        private string _imageName;
        private Bitmap _bingImage;

        /// <summary>
        /// Create a bingObject
        /// </summary>
        /// <param name="countryName">E.g. United States</param>
        /// <param name="downloadURL">E.g. http://www.bing.com/?mkt=en-US</param>
        public BingObject(string countryName, string downloadURL)
        {
            _countryName = countryName;
            _downloadURL = downloadURL;
            // Entries are only appended and never cleared, so calling GetBingImageFileAndHotHits
            // again adds a second set after the first.
            _hotURLs = new List<string>();
            _hotDescriptions = new List<string>();
        }
        /// <summary>
        /// Image name
        /// </summary>
        public string ImageName
        {
            get { return _imageName; }
            set { _imageName = value; }
        }

        /// <summary>
        /// The country name
        /// </summary>
        public string CountryName
        {
            get { return _countryName; }
        }
        /// <summary>
        /// The URL from which to download the bing images
        /// </summary>
        public string DownloadURL
        {
            get { return _downloadURL; }
        }
        /// <summary> 
        /// Downloaded bing image
        /// </summary>
        public Bitmap Image
        {
            get { return _bingImage; }
            set { _bingImage = value; }
        }
        /// <summary>
        /// The image URL to download
        /// </summary>
        public string ImageURL
        {
            get { return _bingImageURL; }
            set { _bingImageURL = value; }
        }
        /// <summary>
        /// The country code for the bing image.E.g. http://www.bing.com/?mkt=en-US gives US
        /// </summary>
        public string CountryCode
        {
            get { return _downloadURL.Substring(_downloadURL.Length - 2, 2).ToUpper(); }
        }
        /// <summary>
        /// Populates the objects ImageURL and HotHits and sets the image name
        /// </summary>
        public void GetBingImageFileAndHotHits()
        {
            // The image URL and name are read outside the try. A missing image marker throws to the
            // caller, and a missing name marker can give a wrong substring or throw.
            string bingData = BingHelper.RetrieveWebPageAsString(_downloadURL);

            string imageStartText = "g_img={url:'";
            int start = bingData.IndexOf(imageStartText);
            if (start < 0)
            {
                throw new ApplicationException("No image was found on " + _downloadURL);
            }
            start += imageStartText.Length;
            int end = bingData.IndexOf('\'', start);
            string imageURL = bingData.Substring(start, end - start);
            // Removes escaping backslashes before the bing base is prepended, e.g. "\/az\/x.jpg"
            // becomes "/az/x.jpg".
            imageURL = imageURL.Replace("\\", "");
            _bingImageURL = BingHelper.bing + imageURL;

            string imageNameStart = "&copy;</div><span>";
            start = bingData.IndexOf(imageNameStart);
            start += imageNameStart.Length;
            end = bingData.IndexOf("</span>", start);
            _imageName = bingData.Substring(start, end-start); 

            // A missing hot-topic marker usually shows up as ArgumentOutOfRangeException, which is
            // caught below. The lists keep whatever was added before the failure.
            try
            {
                string hotstart_marker = "g_hot=";
                start = bingData.IndexOf(hotstart_marker);
                start += hotstart_marker.Length;
                end = bingData.IndexOf("}};;", start);
                string hot = bingData.Substring(start, end - start);
                string[] parts = hot.Split(new string[] { "}" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string part in parts)
                {
                    // Drops the first 7 characters and the last one, so a 20-character part yields
                    // characters 7 to 18. The first ",1:" is then removed, joining the two fields,
                    // and single quotes are stripped. Without ",1:" Remove throws.
                    string sub = part.Substring(7, part.Length - 8);
                    int commaLocation = sub.IndexOf(",1:");
                    sub = sub.Remove(commaLocation, 3);
                    sub = sub.Replace("'", "");
                    _hotDescriptions.Add(sub);
                }

                string search_marker = "<a href=\"";
                // Only hot links 1 to 4 are read, matching the 1-based indices of GetHotLinkURL.
                // Each URL runs from just after the nearest preceding href=" up to and including
                // its ";form=hphotN" marker.
                for (int i = 1; i < 5; i++)
                {
                    string repeat_marker = ";form=hphot" + i.ToString();
                    end = bingData.IndexOf(repeat_marker);
                    end += repeat_marker.Length;
                    start = bingData.LastIndexOf(search_marker, end);
                    start += search_marker.Length;
                    _hotURLs.Add(bingData.Substring(start, end - start));
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }
        /// <summary>
        /// Download the bing image file and put it in the Image property
        /// </summary>
        public void DownloadImage()
        {
            _bingImage = BingHelper.RetriveBitmapAtLocation(_bingImageURL);
        }
        /// <summary>
        /// Returns the description from the hot links list
        /// </summary>
        /// <param name="index">index (1-4)</param>
        /// <returns></returns>
        internal string GetHotLinkDescription(int index)
        {
            // index is 1-based. An index beyond the count gives null, and 0 or below throws.
            if (_hotDescriptions.Count < index)
                return null;
            return _hotDescriptions[index - 1];
        }
        /// <summary>
        /// Returns the URL from the hot links list
        /// </summary>
        /// <param name="index">index (1-4)</param>
        /// <returns></returns>
        internal string GetHotLinkURL(int index)
        {
            if (_hotURLs.Count < index)
                return null;
            return _hotURLs[index-1]; 
        }
    }
}
