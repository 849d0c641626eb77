/*
 * Drives the rider from chosen start points over boost pads, jump pads and a ramp to check that
 * each acts only within its own range. Each Game.Race call starts from the given position, and
 * sampling every 0.02 s records the highest point reached.
 */
using UnityEngine;
using Xunit;

namespace Alranix.REPO.TheGrid.Tests;

public class RidingTests
{
    [Fact]
    public void BoostPadsAddSpeedOnlyWithinTheirRadiusAndHeight()
    {
        Game.Race(new Vector3(-36f, 1f, -30f));
        Game.Frames(1f);
        // Starting on the pad gives 72 mph after a second, while a start four units further along
        // z gets no boost.
        Assert.Equal(72, Game.Mph);

        Game.Race(new Vector3(-36f, 1f, -34f));
        Game.Frames(1f);
        Assert.Equal(40, Game.Mph);

        Game.Race(new Vector3(-6f, 1f, 30f));
        Game.Frames(1f);
        Assert.Equal(40, Game.Mph);
    }

    [Fact]
    public void JumpPadsLaunchOnlyWithinTheirRadiusAndTheRiderFallsBack()
    {
        float highest = 0f;
        Game.Race(new Vector3(14f, 1f, 0f));
        // 60 samples of 0.02 s cover 1.2 s of flight.
        for (int i = 0; i < 60; i++)
        {
            Game.Frames(0.02f);
            highest = Mathf.Max(highest, Game.Local.position.y);
        }
        // The launch must peak between 4 and 5, and the rider must be back near height 1 within
        // 0.4 s.
        Assert.InRange(highest, 4f, 5f);
        Game.Frames(0.4f);
        Assert.InRange(Game.Local.position.y, 0.9f, 1.2f);

        highest = 0f;
        Game.Race(new Vector3(14f, 1f, 3.5f));
        for (int i = 0; i < 60; i++)
        {
            Game.Frames(0.02f);
            highest = Mathf.Max(highest, Game.Local.position.y);
        }
        // A start 3.5 units off the pad centre must get no lift.
        Assert.InRange(highest, 0.99f, 1.02f);
    }

    [Fact]
    public void TheRiderClimbsARampFollowsTheTopDeckAndFallsIntoTheHole()
    {
        float highest = 0f;
        Game.Race(new Vector3(-68f, 1f, 0f));
        // 250 samples cover 5 s, enough to climb the ramp, cross the top deck at about 13.5 to 15,
        // and drop through the hole to the floor past x -13, back at cruise speed.
        for (int i = 0; i < 250; i++)
        {
            Game.Frames(0.02f);
            highest = Mathf.Max(highest, Game.Local.position.y);
        }
        Assert.InRange(highest, 13.5f, 15f);
        Assert.InRange(Game.Local.position.y, 0.9f, 1.2f);
        Assert.True(Game.Local.position.x > -13f);
        Assert.Equal(40, Game.Mph);
    }
}
