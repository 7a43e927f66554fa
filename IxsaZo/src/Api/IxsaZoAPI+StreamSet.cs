/*
 * Maps a stream set and gives it equality by Id, both on the type itself and through a separate
 * comparer. Id is the only field that takes part.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxsaZo.Annotations;

namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI {
        [DataContract]
        public class StreamSet {
            [DataMember(Name = "id")]
            public long Id { get; set; }

            [DataMember(Name = "key")]
            public string Key { get; set; }

            [DataMember(Name = "description")]
            public string Description { get; set; }

            [DataMember(Name = "streamlist")]
            [CanBeNull]
            public StreamList StreamList { get; set; }

            /// <summary>
            /// Any non-StreamSet argument becomes null through the as cast and so compares unequal.
            /// </summary>
            public override bool Equals(object value) {
                return Equals(value as StreamSet);
            }

            public bool Equals(StreamSet value) {
                if (value == null) {
                    return false;
                }

                if (ReferenceEquals(this, value)) {
                    return true;
                }

                // Key, Description and StreamList play no part in equality.
                return Id == value.Id;
            }

            public override int GetHashCode() {
                // Narrowing the long Id to int can give distinct Ids the same hash. That is
                // allowed, since Equals still compares the full Id.
                return (int)Id;
            }

            /// <summary>
            /// Compares by Id like Equals, for use in hashed collections or LINQ set operations.
            /// </summary>
            public class EqualityComparer : IEqualityComparer<StreamSet> {
                public bool Equals(StreamSet x, StreamSet y) {
                    return x.Id == y.Id;
                }

                public int GetHashCode(StreamSet obj) {
                    return (int)obj.Id;
                }
            }

        }
    }
}
