using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty world, a fresh clock and no saved values.</summary>
public abstract class World
{
    protected World()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Scenes.Register();
    }

    /// <summary>Loads the game scene and runs its first frame, as the engine does.</summary>
    protected static Player Game(int seed = 1)
    {
        Random.InitState(seed);
        SceneManager.LoadScene(1);
        Engine.Step();
        return new Player();
    }

    /// <summary>The game scene with the car loaded and the plane just off the runway.</summary>
    protected static Player Flying()
    {
        var p = Game();
        p.CloseMissionWindow();
        p.DriveIn();
        p.TakeOff();
        return p;
    }

    protected static GameObject Find(string name) => Engine.Find(name);
    protected static string Text(string name) => Player.Text(name);
    protected static bool Shown(string name) => Player.Shown(name);
    protected static T Field<T>(object target, string name) => Scenes.Field<T>(target, name);
}
