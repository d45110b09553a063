/*
 * Has the same sender and ShotEventArgs signature as ShotBeginsEventHandler.
 */
using System.Runtime.CompilerServices;

namespace CinemaDirector {
    public delegate void ShotEndsEventHandler(object sender, ShotEventArgs e);
}
