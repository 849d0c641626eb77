/*
 * The four phases the grid code names: Waiting, Countdown, Racing, Finished.
 */
namespace Alranix.REPO.TheGrid
{
    internal enum GridPhase
    {
        Waiting,
        Countdown,
        Racing,
        Finished
    }
}
