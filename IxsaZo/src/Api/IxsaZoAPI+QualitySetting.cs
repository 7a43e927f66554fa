/*
 * Data contracts for stream qualities and a member's choice among them. A QualitySetting describes
 * one quality the server offers, with its bitrate and whether it is premium-only. A
 * PreferredQuality ties a quality id to a device category and a connection class.
 * FromQualitySetting builds one for native mobile or for no category, on wifi or on cellular.
 */
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        [DataContract]
        public class QualitySetting {
            [DataMember(Name = "id")] public int Id { get; set; }
            [DataMember(Name = "key")] public string Key { get; set; }
            [DataMember(Name = "name")] public string Name { get; set; }
            private string description;
            /// <summary>
            /// Falls back to Name when no description was set, so the getter returns null only when
            /// both are null.
            /// </summary>
            [DataMember(Name = "description")] public string Description { get => description ?? Name; set => description = value; }
            [DataMember(Name = "position")] public int Position { get; set; }
            [DataMember(Name = "default")] public bool? Default { get; set; }
            [DataMember(Name = "premium_only")] public bool PremiumOnly { get; set; }
            [DataMember(Name = "content_quality")] public ContentQualityInfo ContentQuality { get; set; }

            [DataContract]
            public class ContentQualityInfo {
                [DataMember(Name = "kilo_bitrate")] public int KiloBitrate { get; set; }
            }
        }

        /// <summary>
        /// A member's chosen quality for one connection class on one kind of device.
        /// </summary>
        [DataContract]
        public class PreferredQuality {
            /// <summary>
            /// The device category id of this app's kind of client.
            /// </summary>
            public const int NativeMobileCategoryId = 3;
            /// <summary>
            /// Sent together with id 3 when nativeMobile is true; otherwise the category is null
            /// and the id 0.
            /// </summary>
            public const string NativeMobileCategory = "native_mobile";

            /// <summary>
            /// Nullable, though FromQualitySetting always fills it from the setting's Id.
            /// </summary>
            [DataMember(Name = "quality_id")] public int? QualityId { get; set; }
            [DataMember(Name = "client_device_category")] public string ClientDeviceCategory { get; set; }
            [DataMember(Name = "client_device_category_id")] public int ClientDeviceCategoryId { get; set; }
            /// <summary>
            /// Holds the raw string; FromQualitySetting writes only "cellular" or "wifi".
            /// </summary>
            [DataMember(Name = "connection_class")] public string ConnectionClassString { get; set; }

            /// <summary>
            /// Null for a null quality.
            /// </summary>
            public static PreferredQuality FromQualitySetting(QualitySetting qualitySetting, bool nativeMobile, bool forCellular) =>
                qualitySetting == null ? null : new PreferredQuality {
                    QualityId = qualitySetting.Id,
                    ClientDeviceCategory = nativeMobile ? NativeMobileCategory : null,
                    ClientDeviceCategoryId = nativeMobile ? NativeMobileCategoryId : 0,
                    ConnectionClassString = forCellular ? "cellular" : "wifi"
                };
        }
    }
}
