using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        /// <summary>
        /// Base of the models that carry artwork: a map of image URL templates by key ("default",
        /// "compact", "label_less" ...).
        /// </summary>
        [DataContract]
        public class ContentWithImages {
            protected Dictionary<string, string> images;

            [DataMember(Name = "images")]
            public virtual Dictionary<string, string> Images {
                get { return images; }
                set { images = value; }
            }

            [IgnoreDataMember]
            public string DefaultImageUrlString => ImageUrlString("default");

            [IgnoreDataMember]
            public string LabelLessImageUrlString => ImageUrlString("label_less");

            [IgnoreDataMember]
            public bool HasArtwork => Images != null && Images.Count > 0;

            [IgnoreDataMember]
            public bool HasDefaultArtwork => DefaultImageUrlString != null;

            [IgnoreDataMember]
            public bool HasLabelLessArtwork => LabelLessImageUrlString != null;

            /// <summary>
            /// The image under key scaled to the given width; null when there is no such image.
            /// </summary>
            public Uri GetSizedImageUri(int size, string key = "default") =>
                GetProportionallyScaledImageUri(ImageUrlString(key), size);

            private string ImageUrlString(string key) =>
                Images != null && Images.TryGetValue(key, out var url) && !string.IsNullOrEmpty(url) ? url : null;
        }
    }
}
