using System;

namespace CinemaDirector {
    /// <summary>
    /// The event args the shot begin and end handlers get; a shot event carries nothing beyond its
    /// sender.
    /// </summary>
    public class ShotEventArgs : EventArgs {
    }
}
