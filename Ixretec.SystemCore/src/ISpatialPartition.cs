/*
 * Contract for storing objects by bounding box and collecting the ones that pass a plane-based
 * cull.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixretec.SystemCore
{
    public interface ISpatialPartition<T>
    {
        void Add(T obj, Bounds bounds);
        void Remove(T obj);
        void Cull(List<T> results, Plane[] planes);
        int Count();
        bool Contains(T obj);
    }
}
