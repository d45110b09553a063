using System;

namespace CinemaDirector {
    /// <summary>
    /// The event args a CutsceneHandler gets; a cutscene event carries nothing beyond its sender.
    /// </summary>
    public class CutsceneEventArgs : EventArgs {
    }
}
