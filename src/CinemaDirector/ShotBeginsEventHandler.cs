/*
 * Delegate signature that takes the sender and ShotEventArgs and returns nothing.
 */
using System.Runtime.CompilerServices;

namespace CinemaDirector {
    public delegate void ShotBeginsEventHandler(object sender, ShotEventArgs e);
}
