/*
 * Public contract that exposes a read-only List of Transforms through Actors.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector {
    public interface IMultiActorTrack {
        // Properties
        List<Transform> Actors { get; }
    }
}
