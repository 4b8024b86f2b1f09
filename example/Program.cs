// The start: does the Unity engine's part for the scripts in src/. It builds the scene in code,
// runs its frames and turns typed commands into the input that the scene's buttons, pointer and
// keys would give, then prints what the screen shows.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// Set by BuildScene; Command and Show reach every part of the scene through these two fields.
    /// </summary>
    public GameManager game;
    public MoreGamesPanel more_games;
    /// <summary>
    /// The card that was sent OnMouseDown, kept until "release" sends it OnMouseUp; while it is
    /// null, "release" falls to default and is reported as unknown.
    /// </summary>
    private Card pressed;

    /// <summary>
    /// The scene as the game's scene holds it. Sprites and clips are blank placeholders named as
    /// the missing art would be.
    /// </summary>
    public static Host BuildScene()
    {
        // Empties any earlier scene first, so a second build does not leave old objects in the
        // lists that FindObjectsOfType and Frame read.
        Engine.NewScene();
        Screen.width = 1280;
        Screen.height = 720;
        Host host = new Host();

        GUI gui = new GameObject("GUI").AddComponent<GUI>();
        // Each public Text field of GUI gets a child object with a Text, and each GameObject field
        // gets a child object; both are named after the field, so Show prints panel names such as
        // main_menu_panel.
        foreach (FieldInfo field in typeof(GUI).GetFields())
        {
            if (field.FieldType == typeof(Text)) field.SetValue(gui, Child(field.Name, gui.transform).AddComponent<Text>());
            if (field.FieldType == typeof(GameObject)) field.SetValue(gui, Child(field.Name, gui.transform));
        }
        // Only main_menu_panel stays active, so the first Show finds exactly one shown panel.
        gui.game_panel.SetActive(false);
        gui.menu_panel.SetActive(false);
        gui.win_panel.SetActive(false);

        FXManager fx = new GameObject("FXManager").AddComponent<FXManager>();
        fx.source = fx.gameObject.AddComponent<AudioSource>();
        fx.clips = new[] { "shuffle", "click", "win" }.Select(n => new AudioClip { name = n }).ToArray();

        // A template is never run and never found, so only the copies that the game instantiates
        // count as cards.
        GameObject prefab = Engine.Prefab("card");
        Card card = prefab.AddComponent<Card>();
        card.back = prefab.AddComponent<SpriteRenderer>();
        card.back.sprite = new Sprite { name = "##" };
        card.nominal_img = Child("nominal", prefab.transform).AddComponent<SpriteRenderer>();
        card.suit_img = Child("suit", prefab.transform).AddComponent<SpriteRenderer>();

        GameObject camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        host.game = camera.AddComponent<GameManager>();
        host.game.card_pref = card;
        host.game.gui = gui;
        // The arrays are indexed by nominal 0 to 12 and by Suits order, so Face turns nominal 9 of
        // Hearts into "10H".
        host.game.nominal_sprites_set = new[] { "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" }.Select(n => new Sprite { name = n }).ToArray();
        host.game.suits_sprites_set = new[] { "C", "D", "H", "S" }.Select(n => new Sprite { name = n }).ToArray();
        host.game.level_seed = 1;

        host.more_games = new GameObject("more games").AddComponent<MoreGamesPanel>();
        host.more_games.gameObject.SetActive(false);
        return host;
    }

    private static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        return go;
    }

    /// <summary>
    /// One command: its input event, then a frame of half a second. Returns false, with nothing
    /// done, for a command it does not know or a card that is not shown.
    /// </summary>
    public bool Command(string line)
    {
        // Empty entries are dropped. numbers is true only for exactly three words whose last two
        // parse: "move 640 360" gives x = 640 and y = 360, while "move 640" falls to default.
        string[] w = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        float x = 0, y = 0;
        bool numbers = w.Length == 3 && float.TryParse(w[1], out x) && float.TryParse(w[2], out y);
        switch (w.Length == 0 ? "" : w[0])
        {
            case "play": case "new": game.NewLevel(); break;
            case "restart": game.RestartLevel(); break;
            case "undo": game.StepBack(); break;
            case "hint": game.ShowHint(); break;
            case "sound": game.SwitchSound(); break;
            case "menu": game.gui.OpenMenu(); break;
            case "resume": game.ChangeState(GameManager.GameState.Game); break;
            case "mainmenu": game.ChangeState(GameManager.GameState.MainMenu); break;
            case "exit": game.gui.Exit(); break;
            case "more": more_games.gameObject.SetActive(true); break;
            // Each when guard sends a known word with the wrong arguments to default.
            case "store" when w.Length == 2: more_games.OpenStoreLink(w[1]); break;
            case "close": more_games.HidePanel(); break;
            case "press" when w.Length == 2:
                if (Press(w[1])) break;
                System.Console.WriteLine("no card " + w[1] + " is shown");
                return false;
            // This only sets the pointer; scripts read it during the frame that this command runs.
            case "move" when numbers: Input.mousePosition = new Vector3(x, y, 0); break;
            case "release" when pressed != null:
                pressed.gameObject.SendMessage("OnMouseUp");
                pressed = null;
                break;
            // The key is down for the single frame run below; Frame then releases it.
            case "key" when w.Length == 2 && w[1] == "escape": Input.PressKey(KeyCode.Escape); break;
            case "screen" when numbers:
                // The casts truncate, so "screen 720.9 1280" gives 720.
                Screen.width = (int)x;
                Screen.height = (int)y;
                break;
            default:
                System.Console.WriteLine("unknown command: " + line);
                return false;
        }
        // Every accepted command advances time by half a second. A tint that Card.ShowHint starts
        // at 1 drops to 0.5 on this frame and clears on the next command's frame.
        Time.deltaTime = 0.5f;
        Engine.Frame();
        return true;
    }

    // The pointer hits the front card of what lies at the named card's place.
    private bool Press(string name)
    {
        // "stock" takes any face-down stock card; any other name matches by sprite names, so a
        // face-down card can be named as well.
        Card[] cards = Object.FindObjectsOfType<Card>();
        Card card = cards.FirstOrDefault(c => name == "stock" ? c.decked : Face(c) == name);
        if (card == null) return false;
        Vector3 at = card.tr.position;
        // Of the cards at the same x and y, the smallest z is drawn in front. Resort gives z =
        // -0.01 * row, so the stock card with the highest row is the one pressed.
        pressed = cards.Where(c => c.tr.position.x == at.x && c.tr.position.y == at.y).OrderBy(c => c.tr.position.z).First();
        pressed.gameObject.SendMessage("OnMouseDown");
        return true;
    }

    private static string Face(Card c)
    {
        return c.nominal_img.sprite.name + c.suit_img.sprite.name;
    }

    /// <summary>The screen, from what the objects show.</summary>
    public string Show()
    {
        GUI gui = game.gui;
        GameObject panel = new[] { gui.main_menu_panel, gui.game_panel, gui.menu_panel, gui.win_panel }.First(p => p.activeSelf);
        StringBuilder s = new StringBuilder();
        s.AppendLine($"state {game.state}, panel {panel.name}, more games {(more_games.gameObject.activeSelf ? "shown" : "hidden")}");
        // Redraw writes these texts only in Game state, so other states show the last values
        // written.
        s.AppendLine($"moves {gui.move_steps_txt.text}, available moves {gui.awailable_steps_txt.text}");
        s.AppendLine($"labels: foundations {gui.nominal1_txt.text} {gui.nominal2_txt.text} {gui.nominal3_txt.text}, columns {gui.table_nom1_txt.text} {gui.table_nom2_txt.text} {gui.table_nom3_txt.text} {gui.table_nom4_txt.text} {gui.table_nom5_txt.text} {gui.table_nom6_txt.text} {gui.table_nom7_txt.text}");
        Card[] cards = Object.FindObjectsOfType<Card>();
        // With no active cards, as before the first deal or while the card objects are hidden,
        // only the three header lines are printed.
        if (cards.Length == 0) return s.ToString();
        for (int i = 0; i < 4; i++) s.AppendLine($"foundation {i + 1}: " + Pile(cards.Where(c => c.removed && c.column == i)));
        s.AppendLine("stock: " + cards.Count(c => c.decked));
        for (int i = 0; i < 7; i++) s.AppendLine($"reserve {i + 1}: " + Pile(cards.Where(c => c.reserved && c.column == i)));
        // Foundations use column 0 to 3 among removed cards; a card that is neither removed,
        // decked nor reserved lies in a column.
        for (int i = 0; i < 7; i++) s.AppendLine($"column {i + 1}: " + Pile(cards.Where(c => !c.removed && !c.decked && !c.reserved && c.column == i)));
        return s.ToString();
    }

    private static string Pile(IEnumerable<Card> pile)
    {
        // Cards are ordered by row. A face-down card prints its back as "##", and a face whose
        // rank is tinted away from white gets "*".
        return string.Join(" ", pile.OrderBy(c => c.row).Select(c => c.back.enabled ? c.back.sprite.name : Face(c) + (c.nominal_img.color.Equals(Color.white) ? "" : "*")));
    }

    public static void Main()
    {
        bool quit = false;
        // Quitting through "exit" or the game's own quit sets quit; it is checked after Command,
        // so no screen is printed once the game has quit.
        Application.quitting += () => quit = true;
        Host host = BuildScene();
        // This first frame runs every script's Start before the opening screen is printed.
        Engine.Frame();
        System.Console.Write(host.Show());
        string line;
        while (!quit && (line = System.Console.ReadLine()) != null)
        {
            try
            {
                if (host.Command(line) && !quit) System.Console.Write(host.Show());
            }
            catch (System.Exception e)
            {
                // As the engine does, a script's exception is logged and the game goes on.
                System.Console.WriteLine("exception: " + e.Message);
            }
        }
    }
}
