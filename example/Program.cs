// Does the engine's part of the game: builds the menu (level 0) and the level (level 1) in code, with
// blank placeholder sprites, and turns typed commands into clicks, keys and game time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

Scenes.Start();
// Reading stops at end of input, when ReadLine gives null, or once Engine.quit is set by
// Application.Quit.
for (string line; !Engine.quit && (line = Console.ReadLine()) != null;) Commands.Do(line);

public static class Scenes
{
    /// <summary>What a click on each UI button runs, as its On Click list does.</summary>
    public static readonly Dictionary<GameObject, Action> onClick = new Dictionary<GameObject, Action>();

    public static void Start()
    {
        Engine.AddLevel(0, Menu);
        Engine.AddLevel(1, Level);
        // Engine.Start clears every kept flag and builds level 0; later loads of either index
        // rerun the builders registered just above.
        Engine.Start(0);
    }

    private static void Menu()
    {
        onClick.Clear();
        Make("Game Manager").AddComponent<GameManager>();
        MainMenu menu = Make("Main Menu").AddComponent<MainMenu>();
        GameObject start = Make("Start");
        Text label = Make("ButtonText", 0, 0, start.transform).AddComponent<Text>();
        label.text = "Start";
        label.fontSize = 60;
        onClick[start] = menu.startGame;
        onClick[Make("Website", 0, -2)] = menu.openWebsite;
    }

    // The line stands on y = 0 from the front spot x = -5 backwards; the action spot, its buttons
    // and the scene exit lie below it.
    private static void Level()
    {
        onClick.Clear();
        // The MainCamera tag is what Camera.main matches on, and it also needs the object to be
        // active.
        Make("Main Camera", 0, 0, null, "MainCamera").AddComponent<Camera>();
        selectEnemy line = Make("Enemies").AddComponent<selectEnemy>();
        line.moveSpeed = 0.3f;
        line.currentDifficulty = 40;

        line.player = Make("Player");
        line.player.AddComponent<rageSystem>().fullPlayerRage = 100;
        line.player.AddComponent<GodMode>();
        AnimatePlayer face = line.player.AddComponent<AnimatePlayer>();
        face.fartMouth = new Sprite("fart mouth", 1, 1);
        face.burpMouth = new Sprite("burp mouth", 1, 1);
        line.player.AddComponent<Animator>();
        Paint(line.player, "player", 1);
        Make("rageBar", 0, 1.5f, line.player.transform).AddComponent<Image>();
        Paint(Make("rageBar_bg", 0, 1.5f, line.player.transform), "rage bar", 1);
        Paint(Make("selection", 0, -1.2f, line.player.transform), "selection", 1);
        // Make takes world coordinates, so Head, Face and Mouth all sit at world y = 0.5. Head's
        // local y is 0.5 under the player at (0, 0), while Face's and Mouth's local y is 0.
        Transform head = Make("Head", 0, 0.5f, line.player.transform).transform;
        Paint(Make("Mouth", 0, 0.5f, Make("Face", 0, 0.5f, head).transform), "mouth", 1);

        // Select's index numbers the enemies from 1 in array order: Enemy 1 at x = -5, Enemy 2 at
        // -2.5, Enemy 3 at 2.5 and Enemy 4 at 5. x = 0 is left empty.
        line.enemyElements = new[] { -5f, -2.5f, 2.5f, 5f }.Select((x, i) => Enemy(i + 1, x)).ToArray();
        line.actionButtons = new[] { "burp", "fart", "bore", "rage" }.Select((tag, i) =>
        {
            // The object name capitalises the tag, so "burp" becomes "Burp". The x of 2i - 3 puts
            // the four 1.5-wide buttons at -3, -1, 1 and 3, with gaps of 0.5.
            GameObject button = Make(char.ToUpper(tag[0]) + tag.Substring(1), 2 * i - 3, -6, null, tag);
            Box(button, 1.5f, 1);
            if (tag == "rage") button.AddComponent<Animator>();
            // While inactive, a button cannot be found by GameObject.Find, so "click Burp" reports
            // no active object until the game shows the buttons.
            button.SetActive(false);
            return button;
        }).ToArray();
        line.actionEffects = new[] { "Burp Effect", "Fart Effect", "Bore Effect", "Rage Effect", "Fail Sign" }.Select(name =>
        {
            GameObject effect = Make(name, 0, -1.5f);
            Paint(effect, name, 1);
            effect.AddComponent<AudioSource>();
            return effect;
        }).ToArray();
        line.actionPosition = Make("Action Position", 0, -3);
        // Each Prefab is built, painted and then taken out of the scene. It gets no frames and is
        // not found by name, and only its Instantiate copies appear.
        line.fartSmoke = Prefab("Fart Smoke", 1);
        line.fartPosition = Make("Fart Spot", 2.5f, -3).transform;
        line.burpBubbles = Prefab("Burp Bubbles", 1);
        line.burpPosition = Make("Burp Spot", 1.5f, -2).transform;
        line.waterFountain = Prefab("Water Fountain", 1);
        line.waterPosition = Make("Fountain Spot", 0, 2).transform;

        line.levelStartBanner = Make("Level Start Banner", 0, 3);
        line.levelStartInfo = Make("Level Start Info", 0, 3, line.levelStartBanner.transform);
        line.levelStartInfo.AddComponent<Text>();
        line.stubbornBar = Make("Stubborn Bar", 0, 4.5f);
        line.stubbornBar.AddComponent<Image>();
        line.endMenu = Make("End Menu");
        // Each score Text is a child of End Menu, so it is inactive in the hierarchy for as long
        // as End Menu is.
        GameObject Score(string name)
        {
            GameObject score = Make(name, 0, 0, line.endMenu.transform);
            score.AddComponent<Text>();
            return score;
        }
        line.totalScoreTime = Score("Total Time");
        line.totalScoreActions = Score("Total Actions");
        line.totalScoreToilets = Score("Total Toilets");
        line.currentScoreTime = Score("Level Time");
        line.currentScoreActions = Score("Level Actions");
        line.currentScoreToilets = Score("Level Toilets");
        GameObject next = Make("Next", 0, -2, line.endMenu.transform);
        // The handler is bound to the component added to Next, which lives under End Menu and so
        // becomes clickable only once End Menu is active.
        onClick[next] = next.AddComponent<c>().NextLevel;
        // Load wakes only active objects, so End Menu's children get Awake only when
        // SetActive(true) is called later, outside loading.
        line.endMenu.SetActive(false);

        foreach (string name in new[] { "Game Time", "Actions Taken", "Current Level" }) Make(name, 0, 5).AddComponent<Text>();
        Paint(Make("Action Menu BG", 0, -6), "action menu", 10);
        Box(Make("God Mode", 7, -6, null, "godmode"), 1, 1);
        line.sceneExit = Make("Scene Exit", -10, -3);
        // Another enabled box touches this trigger when, on each axis, twice the distance between
        // centres is at most the sum of the sizes. For example, a 1-by-2 box at (-10, -1) does
        // touch it, since 2·2 ≤ 2 + 2.
        Box(line.sceneExit, 2, 2).isTrigger = true;
        line.sceneExit.AddComponent<DestroyEnemy>();
        Make("Floor", -16, 3).AddComponent<BuildFloor>().floorType = new[] { Prefab("Floor Tile", 2) };
    }

    /// <summary>
    /// Each enemy gets a 1-by-2 box and 100 energy. Its energy bar is a child 1.5 above it, at
    /// local (0, 1.5) whatever x is.
    /// </summary>
    private static GameObject Enemy(int number, float x)
    {
        GameObject enemy = Make("Enemy " + number, x, 0, null, "enemy");
        Box(enemy, 1, 2);
        energySystem energy = enemy.AddComponent<energySystem>();
        energy.totalEnemyEnergy = 100;
        energy.damageFromActions = new float[] { 20, 20, 20, 100 };
        enemy.AddComponent<AnimateEnemy>();
        enemy.AddComponent<Animator>();
        Paint(enemy, "enemy", 1);
        Make("Enemy " + number + " Energy", x, 1.5f, enemy.transform).AddComponent<Image>();
        return enemy;
    }

    private static GameObject Make(string name, float x = 0, float y = 0, Transform parent = null, string tag = "Untagged")
    {
        GameObject go = new GameObject(name) { tag = tag };
        go.transform.parent = parent;
        // The parent is set first so that the position setter can turn the world point into a
        // local one. For example, Make(..., 5, 1.5, parent at (5, 0)) stores local (0, 1.5).
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    private static void Paint(GameObject go, string sprite, float size) { go.AddComponent<SpriteRenderer>().sprite = new Sprite(sprite, size, size); }

    private static BoxCollider2D Box(GameObject go, float width, float height)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        return box;
    }

    /// <summary>
    /// The returned Transform is what callers pass to Instantiate, which then hands back the copy's
    /// Transform rather than its GameObject.
    /// </summary>
    private static Transform Prefab(string name, float size)
    {
        GameObject go = Make(name);
        Paint(go, name, size);
        Engine.Prefab(go);
        return go.transform;
    }
}

public static class Commands
{
    /// <summary>Runs one typed command: click NAME, wait SECONDS, key KEY or show NAME.</summary>
    public static void Do(string line)
    {
        // Splitting into at most two parts keeps the rest of the line whole, so names with spaces
        // such as "Enemy 1" work. An empty line leaves words[0] as "", which does nothing.
        string[] words = line.Trim().Split(' ', 2);
        string name = words.Length > 1 ? words[1] : "";
        try
        {
            switch (words[0])
            {
                case "click":
                    // Find sees only active objects. Unmapped targets go through Engine.Click,
                    // where the game's Raycast picks the first enabled box under that point.
                    GameObject target = GameObject.Find(name);
                    if (target == null) Console.WriteLine("No active object named " + name);
                    else if (Scenes.onClick.TryGetValue(target, out Action handler))
                    {
                        handler();
                        // Running one frame lets a handler's Destroy or LoadLevel take effect,
                        // since both wait for the end of a frame.
                        Engine.Frame();
                    }
                    else Engine.Click(target.transform.position);
                    break;
                case "wait":
                    // The frame count is Math.Round(seconds / 0.02): "wait 1" runs 50 frames,
                    // while "wait 0.01" rounds 0.5 to even and runs none. The invariant culture
                    // makes "." the decimal point in any locale.
                    Engine.Run(float.Parse(name, CultureInfo.InvariantCulture));
                    break;
                case "key":
                    // Enum.Parse is case-sensitive. It also accepts numbers such as "27", and an
                    // unknown name throws an ArgumentException, which the catch below reports.
                    Engine.Press(Enum.Parse<KeyCode>(name));
                    break;
                case "show":
                    Show(name);
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("Unknown command " + words[0] + "; try click NAME, wait SECONDS, key Escape or show NAME");
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException)
        {
            // Only parse errors are caught and printed; any other exception ends the program's
            // loop.
            Console.WriteLine("Can't read \"" + name + "\": " + e.Message);
        }
    }

    private static void Show(string name)
    {
        // Unlike click, this looks at inactive objects too, taking the first in scene order when
        // names repeat. Prefabs are not in the list.
        GameObject go = Engine.objects.FirstOrDefault(o => o.name == name);
        if (go == null)
        {
            Console.WriteLine("No object named " + name);
            return;
        }
        List<string> parts = new List<string> { go.activeInHierarchy ? "active" : "inactive", "at " + go.transform.position };
        if (go.GetComponent(typeof(Text)) is Text text) parts.Add("text \"" + text.text + "\" size " + text.fontSize);
        if (go.GetComponent(typeof(Image)) is Image image) parts.Add("fill " + image.fillAmount);
        if (go.renderer is SpriteRenderer sprite) parts.Add("sprite " + sprite.sprite.name + (sprite.enabled ? "" : " (hidden)") + " on " + sprite.sortingLayerName + ", " + sprite.color);
        // The flags are a SortedDictionary, so they print in name order, each as name and true or
        // false.
        if (go.GetComponent(typeof(Animator)) is Animator animator) parts.AddRange(animator.flags.Select(flag => flag.Key + " " + flag.Value));
        Console.WriteLine(name + ": " + string.Join(", ", parts));
    }
}
