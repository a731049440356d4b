/*
 * Check the mission briefing text for every ordered pair of airports, and the cargo gate of the
 * first plane prefab as it opens over frames, closes, and opens at once.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BuildTests : World
{
    [Fact]
    public void Briefing_names_two_different_airports_and_the_reward_of_their_route()
    {
        var names = new[] { "Freedom Island", "Green Island", "Whale Island" };
        var seen = new HashSet<(int, int)>();
        // Seeds are tried from 0 until all six ordered pairs of the three airports have appeared,
        // stopping at 200, so the final check fails if any pair never comes up.
        for (int seed = 0; seen.Count < 6 && seed < 200; seed++)
        {
            Game(seed);
            int start = PlayerPrefs.GetInt("Mission_Start"), finish = PlayerPrefs.GetInt("Mission_Finish");
            Assert.NotEqual(start, finish);
            seen.Add((start, finish));
            // Only airports 0 and 1, in either order, sum to 1 and pay 160; any other pair, such
            // as 0 and 2 or 2 and 1, pays 150.
            int reward = start + finish == 1 ? 160 : 150;
            Assert.Equal("Point of departure:\n<color=yellow>" + names[start] + "</color>\nPoint of destination:\n<color=yellow>"
                + names[finish] + "</color>\nMaximum reward: <color=yellow>" + reward + " gold </color>", Text("MissionInfo"));
        }
        Assert.Equal(6, seen.Count);
    }

    [Fact]
    public void Cargo_bay_opens_and_closes_frame_by_frame_or_opens_at_once()
    {
        var prefab = Scenes.Prefabs().planes[0];
        var plane = Object.Instantiate(prefab).GetComponent<AirPlaneController>();
        var gate = plane.transform.Find("CargoGate");

        plane.OpenCargo();
        Assert.False(plane.cargoClosed);
        Engine.Run(1f);
        // After one second the gate must be partway: past the closed angle 0 (near 360 in this
        // range) but not yet at the open 326.
        Assert.InRange(gate.localRotation.eulerAngles.x, 326.1f, 359f);
        Engine.Run(3f);
        Assert.Equal(326f, gate.localRotation.eulerAngles.x, 0.01f);

        plane.CloseCargo();
        Assert.True(plane.cargoClosed);
        Engine.Run(4f);
        Assert.Equal(0f, gate.localRotation.eulerAngles.x, 0.01f);

        plane.OpenCargoInstantly();
        Assert.False(plane.cargoClosed);
        Assert.Equal(326f, gate.localRotation.eulerAngles.x, 0.01f);
    }
}
