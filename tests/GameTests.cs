/*
 * Drives the whole game headlessly: each test rebuilds the scene, then steps frames, injects
 * touches and back-key presses, and asserts on the singleton managers and on the enemies parented
 * under the spawn position. The helpers build on each other. Frames and Until step the engine, Tap
 * and Back inject one input and then step a frame, and PlayOutWave combines them to record a wave,
 * kill its survivors and wait for the wave counter to rise. Game state lives in singletons, so
 * each test relies on the constructor rebuilding the scene, since xUnit makes a fresh class
 * instance per test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using EnemyTypes = EnemyBehaviour.EnemyTypes;

/// <summary>
/// Each test builds the scene with the start's own method and drives frames, touches and the back
/// key through the stand-in engine.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Frame is PlayOutWave's own counter when the enemy was first seen at local y 0, not the
    /// engine's frame count.
    /// </summary>
    private record Spawned(EnemyTypes Type, int Frame, bool IsLast);

    public GameTests()
    {
        Program.BuildScene();
        // Seeding after the build makes later random choices, such as enemy kinds, repeat on every
        // run, so the kind-band assertions are deterministic.
        UnityEngine.Random.InitState(1);
    }

    /// <summary>
    /// Returns a snapshot taken at each read. An enemy counts as alive only while it is a child of
    /// the spawn position, and the assertions after kills or recycling expect it to have left that
    /// parent.
    /// </summary>
    private static EnemyBehaviour[] Alive
    {
        get
        {
            Transform spawnPos = Config.instance.EnemySpawnPos.transform;
            return Enumerable.Range(0, spawnPos.childCount).Select(i => spawnPos.GetChild(i).GetComponent<EnemyBehaviour>()).ToArray();
        }
    }

    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// The condition is checked before each frame, so no frame runs if it already holds. A test
    /// fails after 3000 frames, which is 50 seconds at the 60 frames per second the tests assume.
    /// </summary>
    private static void Until(Func<bool> condition)
    {
        for (int frame = 0; !condition(); frame++)
        {
            Assert.True(frame < 3000, "timed out");
            Engine.Frame();
        }
    }

    /// <summary>
    /// The touch is only acted on once a frame runs, so every tap costs exactly one frame.
    /// </summary>
    private static void Tap(Vector3 position)
    {
        Engine.Touch(position);
        Engine.Frame();
    }

    private static void Back()
    {
        Engine.PressKey(KeyCode.Escape);
        Engine.Frame();
    }

    /// <summary>Runs until the wave's last enemy has spawned and a second more.</summary>
    private static void SpawnAll()
    {
        Until(() => Alive.Any(e => e.IsLastEnemyOfWave));
        Frames(60);
    }

    private static void KillAll()
    {
        // Uses one snapshot and spends one frame per tap. Each position is read just before its
        // tap, so enemies that moved in between are still hit.
        foreach (EnemyBehaviour enemy in Alive)
        {
            Tap(enemy.transform.position);
        }
    }

    /// <summary>Records each spawn of the current wave, then kills what is left and waits for the next wave.</summary>
    private static List<Spawned> PlayOutWave()
    {
        int wave = GameManager.instance.CurrentWave, frame = 0;
        var spawned = new List<Spawned>();
        Until(() =>
        {
            // Local y 0 marks an enemy on its spawn frame. The closure reads frame while AddRange
            // runs, so each record gets the current count, for example 120 for an enemy seen two
            // seconds into recording.
            spawned.AddRange(Alive.Where(e => e.transform.localPosition.y == 0).Select(e => new Spawned(e.CurrentTypeOfEnemy, frame, e.IsLastEnemyOfWave)));
            frame++;
            return spawned.Any(s => s.IsLast);
        });
        Frames(60);
        KillAll();
        // Waiting for CurrentWave to exceed the recorded number means the next wave has begun
        // before the helper returns.
        Until(() => GameManager.instance.CurrentWave > wave);
        return spawned;
    }

    [Fact]
    public void StartOpensOnTheMainMenuWithNoWaveRunning()
    {
        // Five seconds of frames with no Play press must start no wave.
        Frames(300);

        Assert.Equal(UIStateManager.UIStates.MainMenu, UIStateManager.instance.CurrentState);
        Assert.Equal(0, GameManager.instance.CurrentWave);
        Assert.Equal(0, ScoreManager.instance.Score);
        Assert.Empty(Alive);
    }

    [Fact]
    public void PlayStartsWaveOneAndItsFirstEnemySpawnsAfterTheWait()
    {
        // Score is added before Play, so the "0" text proves that Play resets it.
        ScoreManager.instance.AddScore(40);
        UIManager.instance.PlayButtonPressed();

        Assert.Equal(UIStateManager.UIStates.GameScreen, UIStateManager.instance.CurrentState);
        Assert.Equal(GameStateManager.GameStates.Game, GameStateManager.instance.CurrentState);
        Assert.Equal("0", UIResources.instance.ScoreText.text);
        Assert.Equal(1, GameManager.instance.CurrentWave);
        Assert.True(UIResources.instance.WaveNumberText.gameObject.activeSelf);
        Assert.Equal("1", UIResources.instance.WaveNumberText.text);
        // The first enemy appears between 119 and 122 frames after Play, about two seconds, and
        // the wave label is hidden by then.
        Frames(118);
        Assert.Empty(Alive);
        Frames(4);
        Assert.Single(Alive);
        Assert.False(UIResources.instance.WaveNumberText.gameObject.activeSelf);
    }

    [Fact]
    public void WavesGrowShortenTheirIntervalAndFollowTheKindBands()
    {
        UIManager.instance.PlayButtonPressed();
        List<List<Spawned>> waves = Enumerable.Range(1, 8).Select(_ => PlayOutWave()).ToList();

        for (int wave = 1; wave <= 8; wave++)
        {
            List<Spawned> spawned = waves[wave - 1];
            // Wave n spawns 5n enemies, for example 15 in wave 3, and the last-flagged one is
            // always the final spawn.
            Assert.Equal(wave * 5, spawned.Count);
            Assert.Equal(spawned.Count - 1, spawned.FindIndex(s => s.IsLast));
            Assert.Single(spawned, s => s.IsLast);
            // The gap between the first two spawns, in seconds to one decimal place, shrinks by
            // 0.1 per wave and bottoms out at 0.4. Wave 1 gives 0.9, and wave 8 gives max(0.4,
            // 0.2) = 0.4.
            Assert.Equal(Math.Max(0.4, 1 - 0.1 * wave), (spawned[1].Frame - spawned[0].Frame) / 60.0, 1);
        }
        // Collects the distinct kinds over an inclusive wave range, sorted by enum value so they
        // match the expected arrays.
        EnemyTypes[] KindsOf(int first, int last) =>
            waves.Skip(first - 1).Take(last - first + 1).SelectMany(w => w.Select(s => s.Type)).Distinct().OrderBy(t => t).ToArray();
        Assert.Equal(new[] { EnemyTypes.Worm }, KindsOf(1, 2));
        Assert.Equal(new[] { EnemyTypes.Worm, EnemyTypes.GreenBug, EnemyTypes.OrangeBug }, KindsOf(3, 4));
        Assert.Equal(new[] { EnemyTypes.Worm, EnemyTypes.GreenBug, EnemyTypes.OrangeBug, EnemyTypes.Centipede }, KindsOf(5, 7));
        Assert.Equal(Enum.GetValues<EnemyTypes>(), KindsOf(8, 8));
    }

    [Fact]
    public void EnemiesThatLeaveTheScreenAreRecycledWithTheirTargetsAndTheWaveEnds()
    {
        UIManager.instance.PlayButtonPressed();
        var targets = new HashSet<GameObject>();

        // Nothing is tapped, so every wave-one enemy walks off; targets are gathered each frame
        // before they are recycled.
        Until(() =>
        {
            targets.UnionWith(Alive.Select(e => e.LookAtGo));
            return GameManager.instance.CurrentWave == 2;
        });

        Assert.Empty(Alive);
        Assert.All(targets, target => Assert.False(target.activeSelf));
        Until(() => Alive.Length == 2);
        // Local y -21 is past the off-screen limit, so both enemies must be removed on the very
        // next frame.
        Array.ForEach(Alive, e => e.transform.localPosition = new Vector3(0, -21, 0));
        Frames(1);
        Assert.Empty(Alive);
    }

    [Fact]
    public void FromWaveFourFarEnemiesAreRemovedAndScoredAfterTheLastKill()
    {
        UIManager.instance.PlayButtonPressed();
        PlayOutWave();
        PlayOutWave();
        PlayOutWave();
        // Three full waves bring the game to wave four, where the far-enemy rule applies.
        Until(() => Alive.Any(e => e.IsLastEnemyOfWave));

        Tap(Alive.Single(e => e.IsLastEnemyOfWave).transform.position);
        Frames(50);
        EnemyBehaviour[] left = Alive;
        // After the last kill and 50 frames, the survivors are moved to (9, -19), and the next
        // frame must remove them and score them.
        Array.ForEach(left, e => e.transform.localPosition = new Vector3(9, -19, 0));
        int score = ScoreManager.instance.Score;
        Frames(1);

        Assert.Empty(Alive);
        // If two enemies worth 10 each were left, the score would rise by exactly 20.
        Assert.Equal(score + left.Sum(e => e.ScoreValue), ScoreManager.instance.Score);
    }

    [Fact]
    public void LastEnemyOfTheNextWaveIsNotRemovedWhenItSpawns()
    {
        UIManager.instance.PlayButtonPressed();
        PlayOutWave();

        Until(() => Alive.Any(e => e.IsLastEnemyOfWave));
        // Two frames after the last enemy of wave two appears, it must still be alive.
        Frames(2);

        Assert.Contains(Alive, e => e.IsLastEnemyOfWave);
        // 50 is the score carried over from wave one, so nothing was removed or scored when the
        // last enemy spawned.
        Assert.Equal(50, ScoreManager.instance.Score);
    }

    [Fact]
    public void TapOnAnEnemyScoresItAndLeavesItsCorpse()
    {
        var log = new StringWriter();
        // Console output is captured so the played sound's name can be checked.
        Console.SetOut(log);
        UIManager.instance.PlayButtonPressed();
        Until(() => Alive.Length == 1);
        EnemyBehaviour enemy = Alive[0];

        Tap(enemy.transform.position);

        Assert.Equal(enemy.ScoreValue, ScoreManager.instance.Score);
        Assert.Equal(enemy.ScoreValue.ToString(), UIResources.instance.ScoreText.text);
        // The wave's remaining count drops from 5 to 4.
        Assert.Equal(4, GameManager.instance.Enemies);
        Assert.Empty(Alive);
        Assert.False(enemy.gameObject.activeSelf);
        Assert.False(enemy.LookAtGo.activeSelf);
        // The corpse is the first child of the dead-sprite parent and is named after the
        // instantiated prefab.
        GameObject corpse = Config.instance.EnemyDeadSpritePos.transform.GetChild(0).gameObject;
        Assert.True(corpse.activeSelf);
        Assert.Equal("WormDead(Clone)", corpse.name);
        Assert.Contains("worm-smash", log.ToString());
    }

    [Fact]
    public void TapOnEmptyGroundOrWhilePausedDoesNothing()
    {
        UIManager.instance.PlayButtonPressed();
        Until(() => Alive.Length == 1);

        // An empty-ground tap, then a pause, then a tap on the enemy while paused; none of these
        // may kill it, so the count stays 5.
        Tap(new Vector3(0, -5, 0));
        Back();
        Tap(Alive[0].transform.position);

        Assert.Single(Alive);
        Assert.Equal(0, ScoreManager.instance.Score);
        Assert.Equal(5, GameManager.instance.Enemies);
    }

    [Fact]
    public void ComboShowsForQuickKillsAndHoldsTheNextWave()
    {
        UIManager.instance.PlayButtonPressed();
        SpawnAll();

        // Killing five enemies in quick succession shows "x5", and wave 2 is held back until the
        // combo text hides, somewhere between 30 and 70 frames later.
        KillAll();
        Frames(30);

        Assert.True(ComboManager.comboAnimation);
        Assert.True(UIResources.instance.ComboText.gameObject.activeSelf);
        Assert.Equal("x5", UIResources.instance.ComboText.text);
        Assert.Equal(1, GameManager.instance.CurrentWave);
        Frames(40);
        Assert.False(UIResources.instance.ComboText.gameObject.activeSelf);
        Assert.Equal(2, GameManager.instance.CurrentWave);
    }

    [Fact]
    public void BackKeyPausesAndResumeButtonPlaysOn()
    {
        UIManager.instance.PlayButtonPressed();
        Until(() => Alive.Length == 1);

        Back();
        Vector3 position = Alive[0].transform.position;
        // With timeScale at 0, the enemy must not move across 200 frames.
        Frames(200);

        Assert.Equal(UIStateManager.UIStates.PauseScreen, UIStateManager.instance.CurrentState);
        Assert.Equal(GameStateManager.GameStates.Pause, GameStateManager.instance.CurrentState);
        Assert.Equal(0f, Time.timeScale);
        Assert.Single(Alive);
        Assert.Equal(position, Alive[0].transform.position);
        UIManager.instance.ResumeButtonPressed();
        Frames(10);
        Assert.Equal(UIStateManager.UIStates.GameScreen, UIStateManager.instance.CurrentState);
        Assert.Equal(1f, Time.timeScale);
        Assert.NotEqual(position, Alive[0].transform.position);
    }

    [Fact]
    public void BackKeyTogglesTheDialogOnMenusAndLeavesTheDeadScreen()
    {
        GameObject dialog = UIResources.instance.QuastionBackground;
        // On the main menu, Back opens the dialog and a second Back closes it.
        Back();
        Assert.True(dialog.activeSelf);
        Back();
        Assert.False(dialog.activeSelf);

        UIManager.instance.PlayButtonPressed();
        Until(() => Alive.Length == 2);
        // The tap leaves a corpse. The first Back then pauses and the second opens the dialog on
        // the pause screen.
        Tap(Alive[0].transform.position);
        Back();
        Back();
        Assert.Equal(UIStateManager.UIStates.PauseScreen, UIStateManager.instance.CurrentState);
        Assert.True(dialog.activeSelf);
        Back();
        Assert.False(dialog.activeSelf);

        UIStateManager.instance.ChangeState(UIStateManager.UIStates.DeadScreen);
        // Leaving the dead screen must clear both enemies and corpses, including the corpse from
        // the earlier tap.
        Back();
        Assert.Equal(UIStateManager.UIStates.MainMenu, UIStateManager.instance.CurrentState);
        Assert.Empty(Alive);
        Assert.Equal(0, Config.instance.EnemyDeadSpritePos.transform.childCount);
    }

    [Fact]
    public void NewGameAfterWaveOneChangesTheBackground()
    {
        RawImage background = UIResources.instance.Background;
        Texture first = background.texture;
        UIManager.instance.PlayButtonPressed();
        // A second Play during wave one keeps the texture; only a new game after a finished wave
        // changes it.
        UIManager.instance.PlayButtonPressed();
        Assert.Same(first, background.texture);

        PlayOutWave();
        UIManager.instance.PlayButtonPressed();

        Assert.NotSame(first, background.texture);
    }
}
