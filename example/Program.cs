// Plays one mission from the briefing to the win panel, then buys a speed upgrade in the shop
// with the gold earned. Every figure printed is computed by the game's own code.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        Scenes.Register();
        SceneManager.LoadScene(1);
        // A frame is stepped before the Player is made, because its constructor looks up the
        // GameController and reads the mission's start and finish airports from PlayerPrefs.
        Engine.Step();
        var player = new Player();
        Console.WriteLine("Briefing:\n  " + Player.Text("MissionInfo").Replace("\n", "\n  "));
        player.Say("mission window");

        player.CloseMissionWindow();
        Engine.Step();
        player.Say("mission window closed");

        player.DriveIn();
        player.Say("car parked in the plane");

        player.TakeOff();
        player.Say("took off");

        player.FlyRings(i => player.Say("ring " + (i + 1)));
        player.Say("rings done, waypoint on the landing place");

        player.Land();
        player.Say("touched down");
        // Until counts stepped frames times Engine.FrameTime, so this allows 60 seconds of
        // unscaled frame time. The open-cargo button showing is taken as the sign that the plane
        // has stopped rolling.
        Player.Until(() => Player.Shown("OpenCargoButton"), 60f, "the plane to stop");
        player.Say("plane stopped");
        player.game.OnOpenCargoButton();
        Engine.Step(2);
        player.Say("cargo bay open");

        player.DriveOut();
        player.Say("car on the parking square");
        Console.WriteLine("  reward: " + Player.Text("WinPanel") + " gold");

        player.game.OnShopButton();
        // The shop button leads to scene 0. The wait also needs the time scale back at 1 before
        // the ShopController is looked up, and gives up after 10 seconds.
        Player.Until(() => SceneManager.GetActiveScene().buildIndex == 0 && Time.timeScale == 1f, 10f, "the shop");
        Engine.Step(2);
        var shop = UnityEngine.Object.FindObjectOfType<ShopController>();
        Console.WriteLine($"[shop] gold: {Player.Text("ScoreText")}, speed upgrade costs {Player.Text("SpeedBarPrice")}");
        // The gold and the next price are printed before and after the click, so the change the
        // game's own code makes can be read from the two lines.
        shop.UpgradeSpeedButtonClicked();
        Engine.Step();
        Console.WriteLine($"[shop] speed upgraded: gold {Player.Text("ScoreText")}, next upgrade costs {Player.Text("SpeedBarPrice")}");
        return 0;
    }
}
