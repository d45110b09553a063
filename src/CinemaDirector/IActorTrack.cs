/*
 * Public contract that exposes one read-only Transform through the Actor property.
 */
using UnityEngine;

namespace CinemaDirector {
    public interface IActorTrack {
        // Properties
        Transform Actor { get; }
    }
}
