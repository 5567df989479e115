/*
 * Drives the example game through typed commands and checks scene objects, component fields and
 * saved files. The constructor gives each test a new temporary data directory, captures console
 * output and restarts the scenes, so every test starts from that state. Parallel runs are disabled
 * because tests share static state such as the random seed, the console writer and selectEnemy's
 * static fields. Begin clicks Start and waits past the banner, Pick chooses an enemy and fixes the
 * roll, and Defeat forces a finishing Burp.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the example's scenes afresh and drives them with its typed commands.
public class GameTests
{
    /// <summary>
    /// Pick sets both difficulties to 100 before applying the seed, so these seeds decide whether
    /// the action fails.
    /// </summary>
    private const int FailSeed = 1, SuccessSeed = 2; // the first roll of 0..100 is 24.9 and 77.1
    private readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        // Each test instance gets its own new directory, set before Scenes.Start is called.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        // Captured so the Website test can look for the address the game prints.
        Console.SetOut(output);
        // xUnit builds a new instance for every test, so the scenes restart for each one.
        Scenes.Start();
    }

    private static void Do(params string[] lines) { foreach (string line in lines) Commands.Do(line); }
    private static T Get<T>(string name) where T : Component => (T) GameObject.Find(name).GetComponent(typeof(T));
    /// <summary>
    /// Looked up again on every access, so it follows scene reloads.
    /// </summary>
    private static selectEnemy Line => Get<selectEnemy>("Enemies");
    private static Vector3 At(string name) => GameObject.Find(name).transform.position;
    /// <summary>
    /// Waiting 3.1 seconds outlasts the three-second level banner; the banner test shows
    /// levelStarted is true by then.
    /// </summary>
    private static void Begin() => Do("click Start", "wait 3.1");

    // Picks the enemy and, once both stand at the action spot, makes the roll of the action fail or succeed.
    private static void Pick(string enemy, int seed)
    {
        // Two seconds lets the player and the enemy reach the action spot.
        Do("click " + enemy, "wait 2");
        Line.currentDifficulty = 100;
        Get<energySystem>(enemy).difficulty = 100;
        // Set last, so the next roll drawn uses this seed.
        UnityEngine.Random.seed = seed;
    }

    private static void Defeat(string enemy)
    {
        Pick(enemy, SuccessSeed);
        // One point left, so the successful Burp empties the energy; fifteen seconds covers the
        // enemy leaving and the line closing up.
        Get<energySystem>(enemy).currentEnemyEnergy = 1;
        Do("click Burp", "wait 15");
    }

    [Fact]
    public void StartLoadsTheLevelAndKeepsTheOneGameManager()
    {
        GameManager manager = GameManager.GM;
        Do("click Start");
        Assert.Equal(1, Application.loadedLevel);
        Assert.NotNull(GameObject.Find("Enemies"));
        // Reloading the menu scene must keep the same manager, with only one object of that name.
        Application.LoadLevel(0);
        Do("wait 0.04");
        Assert.Same(manager, GameManager.GM);
        Assert.Single(Engine.objects, go => go.name == "Game Manager");
    }

    [Fact]
    public void WebsiteOpensTheAddressAndTheButtonTextPulses()
    {
        Do("click Website");
        Assert.Contains("http://studio.example", output.ToString());
        Do("wait 3");
        // The font size alternates from 65 back to 60 half a second later.
        Assert.Equal(65, Get<Text>("ButtonText").fontSize);
        Do("wait 0.5");
        Assert.Equal(60, Get<Text>("ButtonText").fontSize);
    }

    [Fact]
    public void EscapeQuits()
    {
        Do("key Escape");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void LevelStartShowsTheBannerAndLaysTheFloor()
    {
        Do("click Start", "wait 0.1");
        Assert.Equal("Level 0", Get<Text>("Level Start Info").text);
        // The bar shows the difficulty as a fraction of 100.
        Assert.Equal(Line.currentDifficulty / 100, Get<Image>("Stubborn Bar").fillAmount);
        Transform[] tiles = Engine.objects.Where(go => go.name == "Floor Tile(Clone)").Select(go => go.transform).ToArray();
        Assert.Equal(3 * 16, tiles.Length);
        // The 48 tiles form three rows of 16: x runs from -15 to 15 in steps of 2, and the rows
        // sit at y = 2, 0 and -2.
        Assert.Equal(new Vector3(-15, 2, 0), tiles[0].position);
        Assert.Equal(new Vector3(15, -2, 0), tiles[^1].position);
        Do("wait 3");
        Assert.Null(GameObject.Find("Level Start Banner"));
        Assert.True(Line.levelStarted);
    }

    [Fact]
    public void PickingAnEnemyWalksBothToTheActionSpot()
    {
        Begin();
        // Clicking the action spot itself selects no enemy.
        Do("click Action Position", "wait 1");
        Assert.False(Line.enemyWasHit);
        // A second pick while Enemy 2 is already chosen is ignored, so Enemy 3 stays at 2.5.
        Do("click Enemy 2", "click Enemy 3", "wait 2");
        Assert.Equal(new Vector3(-1.5f, -3, 0), At("Enemy 2"));
        Assert.Equal(new Vector3(1.5f, -3, 0), At("Player"));
        Assert.Equal(new Vector3(2.5f, 0, 0), At("Enemy 3"));
        Assert.NotNull(GameObject.Find("Burp"));
        Assert.NotNull(GameObject.Find("Rage"));
    }

    [Theory]
    [InlineData("Burp", 0)]
    [InlineData("Fart", 1)]
    [InlineData("Bore", 2)]
    public void AnActionWearsEnergyDownOrFails(string action, int index)
    {
        Begin();
        energySystem energy = Get<energySystem>("Enemy 2");
        Pick("Enemy 2", SuccessSeed);
        // After a success, both walk back to their places in the line and the action button is
        // removed.
        Do("click " + action, "wait 7");
        Assert.Equal(100 - energy.damageFromActions[index], energy.currentEnemyEnergy);
        float rage = Line.currentRage;
        Assert.True(rage > 0);
        Assert.Equal(new Vector3(-2.5f, 0, 0), At("Enemy 2"));
        Assert.Equal(new Vector3(0, 0, 0), At("Player"));
        Assert.Null(GameObject.Find(action));

        // On a failure the Fail Sign shows, energy is unchanged, and the rage meter drops below
        // its earlier level.
        Pick("Enemy 2", FailSeed);
        Do("click " + action, "wait 3.5");
        Assert.True(GameObject.Find("Fail Sign").renderer.enabled);
        Do("wait 4");
        Assert.Equal(100 - energy.damageFromActions[index], energy.currentEnemyEnergy);
        Assert.True(Line.currentRage < rage);
        Assert.Equal(new Vector3(-2.5f, 0, 0), At("Enemy 2"));
    }

    [Fact]
    public void RageIsRefusedUntilTheMeterIsFull()
    {
        Begin();
        Pick("Enemy 2", SuccessSeed);
        // Rage with a meter that is not full only flags clickedInactive and leaves energy at 100.
        Do("click Rage", "wait 0.5");
        Assert.True(Get<Animator>("Rage").flags["clickedInactive"]);
        Do("wait 3");
        Assert.Equal(100, Get<energySystem>("Enemy 2").currentEnemyEnergy);
        Do("click God Mode");
        Pick("Enemy 2", SuccessSeed);
        // With God Mode on, a rage of 40 is enough to make the Rage button active.
        Line.currentRage = 40;
        Assert.True(Get<Animator>("Rage").flags["punchActive"]);
        Do("click Rage", "wait 5");
        Assert.Equal(0, Line.currentRage);
        Assert.Equal(0, Get<energySystem>("Enemy 2").currentEnemyEnergy);
    }

    [Fact]
    public void GodModeTogglesTheOffsetAndTheMenuColour()
    {
        Begin();
        // A short wait lets the toggle apply; a second click restores the offset to 0 and the
        // colour to white.
        Do("click God Mode", "wait 0.02");
        Assert.Equal(100, selectEnemy.godModeOffset);
        Assert.Equal(Color.black, Get<SpriteRenderer>("Action Menu BG").color);
        Do("click God Mode", "wait 0.02");
        Assert.Equal(0, selectEnemy.godModeOffset);
        Assert.Equal(Color.white, Get<SpriteRenderer>("Action Menu BG").color);
    }

    [Fact]
    public void AFailureThatEmptiesTheMeterLosesTheSpot()
    {
        Begin();
        Pick("Enemy 3", FailSeed);
        // A failure that empties the meter swaps them: the player takes Enemy 3's place at 2.5,
        // and Enemy 3 moves to 0.
        Do("click Burp", "wait 7");
        Assert.Equal(new Vector3(2.5f, 0, 0), At("Player"));
        Assert.Equal(new Vector3(0, 0, 0), At("Enemy 3"));
    }

    [Fact]
    public void ADefeatedEnemyLeavesAndTheLineMovesForward()
    {
        Begin();
        Defeat("Enemy 2");
        Assert.Null(GameObject.Find("Enemy 2"));
        Assert.Equal(3, selectEnemy.howManyEnemies);
        // Everyone behind the gap moves up 2.5: Enemy 1 reaches -5 and Enemy 4 reaches 2.5.
        Assert.Equal(new Vector3(-5, 0, 0), At("Enemy 1"));
        Assert.Equal(new Vector3(-2.5f, 0, 0), At("Player"));
        Assert.Equal(new Vector3(0, 0, 0), At("Enemy 3"));
        Assert.Equal(new Vector3(2.5f, 0, 0), At("Enemy 4"));
    }

    [Fact]
    public void TheTimeActionsAndLevelTextsCount()
    {
        Begin();
        Do("click Enemy 2", "wait 2", "click Bore", "wait 0.1");
        // Only two seconds show after Begin's 3.1-second wait, so the clock starts after the
        // banner.
        Assert.Contains("00:02", Get<Text>("Game Time").text);
        Assert.Contains(">1<", Get<Text>("Actions Taken").text);
        Assert.Equal("Level  0", Get<Text>("Current Level").text);
    }

    [Fact]
    public void TheLevelEndsWithTheScoresSavedAndNextCarriesThemOn()
    {
        Begin();
        Defeat("Enemy 2");
        Defeat("Enemy 1");
        // Two defeats end this level: a fountain appears, the two actions and one toilet are
        // shown, and the rage bar is gone.
        Assert.NotNull(GameObject.Find("Water Fountain(Clone)"));
        Assert.Equal("+2", Get<Text>("Level Actions").text);
        Assert.Equal("1", Get<Text>("Total Toilets").text);
        Assert.Null(GameObject.Find("rageBar"));
        SaveGameInfo saved = (SaveGameInfo) SaveManager.LoadGame("linerage.dat");
        Assert.Equal((2, 1, Line.score_totalTime), (saved.savedActions, saved.savedToilets, saved.savedTime));
        // Next starts level 1 with the saved action count and time carried over.
        Do("click Next", "wait 0.1");
        Assert.Equal("Level  1", Get<Text>("Current Level").text);
        Assert.Equal(2, Line.score_totalActions);
        Assert.Equal(saved.savedTime, Line.score_totalTime);
    }

    [Fact]
    public void AMissingOrUnreadableSaveGivesNull()
    {
        // Both a missing file and truncated XML yield null instead of throwing.
        Assert.Null(SaveManager.LoadGame("none.dat"));
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "bad.dat"), "<SaveGameInfo><savedTime>soon");
        Assert.Null(SaveManager.LoadGame("bad.dat"));
    }

    [Fact]
    public void AnActionFailsOnlyWhenTheRollIsWithinHalfTheCombinedDifficulty()
    {
        Begin();
        Pick("Enemy 2", 43); // rolls 19.05
        // With difficulties 64 and 25, the roll of 19.05 fails and the roll of 21.96 succeeds.
        Line.currentDifficulty = 64;
        Get<energySystem>("Enemy 2").difficulty = 25;
        Assert.False(Line.getActionResult());
        UnityEngine.Random.seed = 22; // rolls 21.96
        Assert.True(Line.getActionResult());
    }

    [Fact]
    public void TheRageMeterStaysWithinEmptyAndFull()
    {
        Begin();
        Line.currentRage = 95;
        // Starting from 95 the meter stops at 100 and fills the bar, and starting from 5 it stops
        // at 0.
        Line.updateRageEnergy(false, true);
        Assert.Equal(100, Line.currentRage);
        Assert.Equal(1, Get<Image>("rageBar").fillAmount);
        Line.currentRage = 5;
        Line.updateRageEnergy(false, false);
        Assert.Equal(0, Line.currentRage);
    }

    [Theory]
    [InlineData(4, -4.9f, false)]
    [InlineData(4, -5f, true)]
    [InlineData(0, 0f, true)]
    public void TheLevelEndsWithNoEnemiesLeftOrThePlayerAtTheFront(int enemies, float playerX, bool ends)
    {
        Begin();
        // With four enemies, the player at -4.9 does not end the level, but at -5 it does; with
        // zero enemies the level ends wherever the player stands.
        selectEnemy.howManyEnemies = enemies;
        Line.player.transform.position = new Vector3(playerX, 0, 0);
        Line.checkEnd();
        Assert.Equal(ends, Line.endMenu.activeInHierarchy);
    }
}
