/*
 * Delegate signature for cutscene event handlers, receiving the sender and CutsceneEventArgs.
 */
using System.Runtime.CompilerServices;

namespace CinemaDirector {
    public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);
}
