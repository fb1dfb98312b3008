/*
 * Drives the game from text. BuildScene builds the scene through Engine.Load, which wakes every
 * manager once all their fields are set. Main then reads standard input line by line and turns
 * each recognised command into a button call, a touch, a key press or a run of frames. After each
 * one it prints the one-line summary built by Describe. Button commands act at once without a
 * frame, while tap and back run exactly one frame, in which the queued input is handled and then
 * cleared.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays Unity's part: builds the scene, then runs frames and hands in the commands typed on standard
/// input, printing after each what the screen shows.
/// </summary>
public static class Program
{
    private const string Usage = "commands: play | resume | tap X Y | back | wait N";

    public static void Main(string[] args)
    {
        // Invariant culture makes float.TryParse read "1.5" with a dot on any machine locale, and
        // makes Describe print positions with a dot too.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        BuildScene();
        // An optional first argument seeds Random after the scene is built, and int.Parse throws
        // for a non-number; without it Random is not seeded, so enemy positions vary from run to
        // run.
        if (args.Length > 0)
        {
            UnityEngine.Random.InitState(int.Parse(args[0]));
        }
        string line;
        // Reads until end of input; each recognised line prints one Describe line, and any other
        // line prints only the usage text.
        while ((line = Console.ReadLine()) != null)
        {
            switch (line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                case ["play"]:
                    UIManager.instance.PlayButtonPressed();
                    break;
                case ["resume"]:
                    UIManager.instance.ResumeButtonPressed();
                    break;
                // The guard sends "tap a b" or a line missing a coordinate to default; e.g. "tap
                // 2.5 -10" queues a touch at screen point (2.5, -10) and runs one frame to handle
                // it.
                case ["tap", var x, var y] when float.TryParse(x, out float screenX) && float.TryParse(y, out float screenY):
                    Engine.Touch(new Vector2(screenX, screenY));
                    Engine.Frame();
                    break;
                case ["back"]:
                    Engine.PressKey(KeyCode.Escape);
                    Engine.Frame();
                    break;
                // Each frame lasts 1/60 s, so "wait 120" moves Time.time on by 2 s at time scale
                // 1; a zero or negative count runs no frame but still prints.
                case ["wait", var n] when int.TryParse(n, out int frames):
                    for (int i = 0; i < frames; i++)
                    {
                        Engine.Frame();
                    }
                    break;
                default:
                    Console.WriteLine(Usage);
                    // continue skips the Describe line below, so a bad command changes nothing and
                    // prints only the usage.
                    continue;
            }
            Console.WriteLine(Describe());
        }
    }

    /// <summary>
    /// What the screen shows: the states, the wave, the shown texts ("-" when hidden), the dialog,
    /// the background texture's index, and each enemy with its position.
    /// </summary>
    private static string Describe()
    {
        // Gives a line such as "GameScreen Game wave=1 score=0 waveText=1 combo=- dialog=off
        // background=0 | Worm(3.2,9.8)"; background is -1 when the shown texture is not one of
        // BackgoundTextures.
        UIResources ui = UIResources.instance;
        string Shown(Text text) => text.gameObject.activeSelf ? text.text : "-";
        // Every child of EnemySpawnPos is listed as an enemy, in child order; recycled enemies are
        // moved under the ObjectPool object and drop out of the list.
        Transform enemies = Config.instance.EnemySpawnPos.transform;
        return $"{UIStateManager.instance.CurrentState} {GameStateManager.instance.CurrentState} wave={GameManager.instance.CurrentWave} score={ui.ScoreText.text} "
            + $"waveText={Shown(ui.WaveNumberText)} combo={Shown(ui.ComboText)} dialog={(ui.QuastionBackground.activeSelf ? "on" : "off")} "
            + $"background={Array.IndexOf(ui.BackgoundTextures, ui.Background.texture)} |"
            + string.Concat(Enumerable.Range(0, enemies.childCount).Select(i => enemies.GetChild(i))
                .Select(e => $" {e.GetComponent<EnemyBehaviour>().CurrentTypeOfEnemy}({e.position.x:0.0},{e.position.y:0.0})"));
    }

    /// <summary>
    /// Builds the scene as the scene file would: values are set while it sleeps, then it wakes.
    /// </summary>
    public static void BuildScene()
    {
        // Everything inside the lambda is created while Engine.Load holds waking off, so no Awake
        // runs before every field is set; afterwards each active root wakes with its children, its
        // components in the order they were added.
        Engine.Load(() =>
        {
            // The managers all sit on this one object, so their Awake calls run in the order they
            // are added here.
            var mainApp = new GameObject("MainApp");
            mainApp.AddComponent<GameManager>();
            mainApp.AddComponent<GameStateManager>();
            mainApp.AddComponent<InputManager>();
            Config config = mainApp.AddComponent<Config>();
            UIResources ui = mainApp.AddComponent<UIResources>();
            mainApp.AddComponent<UIStateManager>();
            mainApp.AddComponent<UIManager>();
            mainApp.AddComponent<ScoreManager>();
            mainApp.AddComponent<ComboManager>();
            // Recycled objects are parented under this object, which the pool looks up by its
            // name.
            new GameObject("ObjectPool");
            // The MainCamera tag is what lets Camera.main find this camera.
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

            // An enemy's OnEnable sets its local position to (x, 0, 0) under this point, so it
            // appears at world (x, 11). It crawls toward a target 21 to 25 units lower, at y -10
            // to -14.
            config.EnemySpawnPos = Place(new GameObject("EnemySpawnPos"), 0, 11);
            config.EnemyDeadSpritePos = Place(new GameObject("EnemyDeadSpritePos"), 0, 11);
            // The arguments are score, speed in units per second and segment count: the worm and
            // the centipede are flex enemies with 3 and 5 segments, and the other three have a
            // single collider.
            config.WormPrefab = Enemy(EnemyBehaviour.EnemyTypes.Worm, 10, 2f, 3);
            config.GreenBugPrefab = Enemy(EnemyBehaviour.EnemyTypes.GreenBug, 20, 3f, 0);
            config.OrangeBugPrefab = Enemy(EnemyBehaviour.EnemyTypes.OrangeBug, 20, 3f, 0);
            config.CentipedePrefab = Enemy(EnemyBehaviour.EnemyTypes.Centipede, 30, 1.5f, 5);
            config.FlyPrefab = Enemy(EnemyBehaviour.EnemyTypes.Fly, 50, 4f, 0);
            // Prefab() objects are inactive, so they never wake, never count for FindObjectOfType
            // and are never hit by Physics2D.RaycastAll; only their spawned copies do.
            config.WormDeadPrefab = Prefab("WormDead");
            config.GreenBugDeadPrefab = Prefab("GreenBugDead");
            config.OrangeBugDeadPrefab = Prefab("OrangeBugDead");
            config.CentipedeDeadPrefab = Prefab("CentipedeDead");
            config.FlyDeadPrefab = Prefab("FlyDead");
            config.LookAtGo = Prefab("LookAt");

            // There are three textures, so ChangeBackgroundTexture accepts index 0 to 2 here; the
            // background starts on index 0.
            ui.BackgoundTextures = new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
            ui.Background = new GameObject("Background").AddComponent<RawImage>();
            ui.Background.texture = ui.BackgoundTextures[0];
            // Panels are named and ordered as UIStates, and only MainMenu starts active, which
            // matches UIStateManager's starting state.
            ui.ScreenPanels = new[] { "MainMenu", "GameScreen", "PauseScreen", "DeadScreen" }.Select(name => new GameObject(name)).ToArray();
            ui.ScreenPanels.Skip(1).ToList().ForEach(panel => panel.SetActive(false));
            // The dialog, wave number and combo text all start hidden, so the first Describe shows
            // dialog=off and "-" for both texts.
            ui.QuastionBackground = new GameObject("QuastionBackground");
            ui.QuastionBackground.SetActive(false);
            ui.WaveNumberText = new GameObject("WaveNumber").AddComponent<Text>();
            ui.WaveNumberText.gameObject.SetActive(false);
            ui.ComboText = new GameObject("Combo").AddComponent<Text>();
            ui.ComboText.gameObject.SetActive(false);
            ui.ScoreText = new GameObject("Score").AddComponent<Text>();
            ui.ScoreText.text = "0";
        });
    }

    private static GameObject Place(GameObject go, float x, float y)
    {
        // Sets the local position, so for a parented object the offset counts from its parent.
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    private static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        // Inactive, so the object and everything under it stay asleep until a spawned copy is
        // activated.
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>
    /// An enemy prefab with its collider on a child tagged "Enemy", or with flexSegments segments
    /// trailing above it, each with a collider, for a flex enemy.
    /// </summary>
    private static GameObject Enemy(EnemyBehaviour.EnemyTypes type, int scoreValue, float speed, int flexSegments)
    {
        GameObject prefab = Prefab(type.ToString());
        EnemyBehaviour enemy = prefab.AddComponent<EnemyBehaviour>();
        enemy.CurrentTypeOfEnemy = type;
        enemy.ScoreValue = scoreValue;
        enemy.Speed = speed;
        enemy.IsFlexEnemy = flexSegments > 0;
        // At least one segment is made. E.g. flexSegments 5 gives segments at local y 0 to 4, all
        // listed in FlexEnemyObjects, while 0 gives one segment at y 0, IsFlexEnemy false and an
        // empty list.
        for (int i = 0; i < Math.Max(flexSegments, 1); i++)
        {
            var segment = new GameObject("Segment") { tag = "Enemy" };
            // With the collider's default 0.5 radius, segments one unit apart just touch, so the
            // whole column answers a touch.
            segment.AddComponent<CircleCollider2D>();
            segment.transform.SetParent(prefab.transform);
            Place(segment, 0, i);
            if (enemy.IsFlexEnemy)
            {
                enemy.FlexEnemyObjects.Add(segment);
            }
        }
        return prefab;
    }
}
