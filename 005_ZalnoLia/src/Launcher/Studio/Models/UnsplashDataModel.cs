/*
 * Maps an Unsplash photo search response onto objects through Newtonsoft.Json attributes: totals,
 * page count and a list of photos. Each photo has its size, description, image URLs and author.
 * JSON ignores the local file and thumbnail paths, which the app fills in. The author link type
 * turns the author's profile address into links with a referral query added.
 */
using Launcher.Studio.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Launcher.Studio.Models
{
    [Serializable]
    public class UnsplashDataModel
    {
        [JsonProperty("total")]
        public long Total { get; set; }

        [JsonProperty("total_pages")]
        public long TotalPages { get; set; }

        [JsonProperty("results")]
        public List<UnsplashDataItem> Results { get; set; }
    }

    [Serializable]
    public class UnsplashDataItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("alt_description")]
        public string AltDescription { get; set; }

        [JsonProperty("urls")]
        public UnsplashDataItemUrls Urls { get; set; }

        [JsonProperty("user")]
        public UnsplashDataUser User { get; set; }

        /// <summary>
        /// Not part of the response; set once the image is stored locally.
        /// </summary>
        [JsonIgnore]
        public string LocalFilePath { get; set; }

        [JsonIgnore]
        public string LocalThumbPath { get; set; }
    }

    [Serializable]
    public class UnsplashDataItemUrls
    {
        [JsonProperty("full")]
        public string Full { get; set; }

        [JsonProperty("regular")]
        public string Regular { get; set; }

        [JsonProperty("thumb")]
        public string Thumb { get; set; }
    }

    [Serializable]
    public class UnsplashDataUser
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("links")]
        public UnsplashDataUserLink Links { get; set; }
    }

    [Serializable]
    public class UnsplashDataUserLink
    {
        [JsonIgnore]
        public string UNSPLASH_POSTFIX
        {
            get
            {
                try
                {
                    // Built again on each access. A configured server prefix that starts with the
                    // dev host tags the link dev; anything else, including no prefix, tags it
                    // prod.
                    return "?utm_source=Obneto_pp_" + ((Properties.Settings.Default.CloudServerPrefix?.ToLower() ?? "").Trim().StartsWith("https://dev.") ? "dev" : "prod") + "&utm_medium=referral";
                }
                catch(Exception)
                {
                    // Any failure while reading the setting falls back to the prod tag.
                    return "?utm_source=Obneto_pp_prod&utm_medium=referral";
                }
            }
        }

        /// <summary>
        /// Private, but still filled during deserialization because JsonProperty marks it; only
        /// AuthorLink exposes it.
        /// </summary>
        [JsonProperty("html")]
        private string Html { get; set; }

        [JsonIgnore]
        public string AuthorLink
        {
            get
            {
                // A null Html gives just the query suffix, because string concatenation treats
                // null as empty.
                return this.Html + UNSPLASH_POSTFIX;
            }
        }

        [JsonIgnore]
        public string UnsplashLink
        {
            get
            {
                return "https://unsplash.com/" + UNSPLASH_POSTFIX;
            }
        }
    }
}
