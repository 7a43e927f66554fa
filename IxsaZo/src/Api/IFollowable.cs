/*
 * Followable entity: an id, a type name, and a sort key for each ordering.
 */
using System;

namespace IxsaZo.Api
{
    public interface IFollowable
    {
        long Id { get; }
        string FollowableEntityType { get; }

        IComparable ValueToOrderBy(IxsaZoAPI.ResultOrdering ordering);
    }
}
