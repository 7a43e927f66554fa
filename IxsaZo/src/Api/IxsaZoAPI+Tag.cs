/*
 * Maps a tag and can build one from a search facet whose field is "tag_name".
 */
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        [DataContract]
        public class Tag {
            public const string SearchFacetField = "tag_name";

            [DataMember(Name = "id")]
            public long Id { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            /// <summary>
            /// Returns null when the facet belongs to another field. Otherwise only Name is filled
            /// and Id stays 0.
            /// </summary>
            public static Tag FromSearchFacet( SearchFacet facet) {
                if(facet.Field != SearchFacetField)
                    return null;

                return new Tag {
                    Name = facet.Name
                };
            }
        }
    }
}
