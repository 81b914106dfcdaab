/*
 * Generic graph node that exposes its neighbours, a world position and an invalid flag.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IPathNode<T>
{
    List<T> Connections
    {
        get;
    }

    Vector3 Position
    {
        get;
    }

    bool Invalid
    {
        get;
    }
}
