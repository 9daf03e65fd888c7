// The start: it does Unity's part as host, building the scene in code, driving the frames,
// taking typed commands as a player's input and printing what the screen shows.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

Scene scene = new Scene();
Console.WriteLine(Scene.Usage);
scene.Show();
string line;
// Ends once Application.quitRequested becomes true or standard input reaches its end, where
// ReadLine returns null; every command is followed by a printout of the new state.
while (!Application.quitRequested && (line = Console.ReadLine()) != null)
{
    scene.Command(line);
    scene.Show();
}

/// <summary>
/// Builds the whole scene in its constructor and keeps the objects that typed commands and Show
/// must reach afterwards.
/// </summary>
public class Scene
{
    public const string Usage = "commands: add NAME | rename INDEX NAME | players N | maxscore N | start | hover | leave | click | press KEY... | wait SECONDS | reset | quit | yes | no | cancel";
    public readonly GameController gameController;
    public readonly GameObject startupUI, winnerUI, arena;
    public readonly start_game_button startButton;
    public readonly Slider playerCountSlider, maxScoreSlider;
    readonly quit_script quit;

    // As Unity loads a scene: every field is set under an inactive root before any Awake or OnEnable.
    public Scene()
    {
        PlayerLoop.Clear();
        GameObject root = new GameObject("Scene");
        root.SetActive(false);
        // Camera.main finds this camera, the only one in the scene.
        Add<Camera>("Main Camera", root).transform.localPosition = new Vector3(0f, 5f, -10f);
        GameObject canvas = Make("Canvas", root);
        startupUI = Make("StartupUI", canvas);
        playerCountSlider = Add<Slider>("PlayerCount", startupUI);
        // minValue keeps its default of 0, so the player count runs from 0 to MaximumPlayers; with
        // wholeNumbers, typing players 2.6 stores 3, and 2.5 stores 2 because MathF.Round rounds
        // halves to even.
        playerCountSlider.maxValue = GameController.MaximumPlayers;
        playerCountSlider.wholeNumbers = true;
        maxScoreSlider = Add<Slider>("MaxScore", startupUI);
        // The limits must come before value: with the default maxValue of 1, setting 100 first
        // would be clamped to 1 and stay there.
        maxScoreSlider.minValue = 1f;
        maxScoreSlider.maxValue = 100f;
        maxScoreSlider.value = 100f;
        startButton = Add<start_game_button>("StartButton", startupUI);
        arena = Make("Arena", root);
        // Arena begins inactive; the start button gets it as GOToActivate and the startup UI as
        // uiToHide.
        arena.SetActive(false);
        Set(startButton, "uiToHide", startupUI);
        Set(startButton, "GOToActivate", arena);
        winnerUI = Make("WinnerUI", canvas);
        TMP_Text winnerName = Add<TMP_Text>("WinnerName", winnerUI);

        // Prefabs stay out of play under an inactive object until they are instantiated.
        GameObject prefabs = Make("Prefabs", root);
        prefabs.SetActive(false);
        // The hand prefab's labels and particle systems are its children; Show prints those labels
        // on the hand's line, and Level reads the three particle systems.
        hand_controller hand = Add<hand_controller>("Hand", prefabs);
        Set(hand, "text", Add<TMP_Text>("Name", hand.gameObject));
        TMP_Text button1 = Add<TMP_Text>("Button1", hand.gameObject), button2 = Add<TMP_Text>("Button2", hand.gameObject);
        Set(hand, "button1Text", button1);
        Set(hand, "button2Text", button2);
        // These two fields are public, so they are assigned directly; Set reaches only non-public
        // fields.
        hand.button1Object = button1.gameObject;
        hand.button2Object = button2.gameObject;
        hand.level1Particles = Add<ParticleSystem>("Level1", hand.gameObject);
        hand.level2Particles = Add<ParticleSystem>("Level2", hand.gameObject);
        hand.level3Particles = Add<ParticleSystem>("Level3", hand.gameObject);
        // A ring_gizmo in the arena and one inside the Cookie prefab both receive the hand prefab
        // as their prefab field.
        Set(Add<ring_gizmo>("Ring", arena), "prefab", hand.gameObject);
        GameObject cookie = Make("Cookie", prefabs);
        Set(Add<ring_gizmo>("Ring", cookie), "prefab", hand.gameObject);
        countdown_script countdown = Add<countdown_script>("Countdown", prefabs);
        // Here the text sits on the countdown object itself, not on a child.
        Set(countdown, "countdownText", countdown.gameObject.AddComponent<TMP_Text>());

        gameController = Add<GameController>("GameController", root);
        gameController.playerCountSlider = playerCountSlider;
        gameController.startupUI = startupUI;
        gameController.winnerGameObject = winnerUI;
        gameController.winner_ui_winning_player_name = winnerName.gameObject;
        gameController.cookiePrefab = cookie;
        gameController.cookiePosition = new Vector3(0f, 0f, 4f);
        gameController.countdownPrefab = countdown.gameObject;
        gameController.countdownParent = canvas.transform;
        quit = Add<quit_script>("Quit", root);
        // Arena and Prefabs keep their own inactive flag, so they stay out of play while the rest
        // of the tree becomes active here.
        root.SetActive(true);
        // One frame passes so that the first printout already shows the scene after its first
        // frame.
        Frame();
    }

    static GameObject Make(string name, GameObject parent)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent.transform);
        return gameObject;
    }

    static T Add<T>(string name, GameObject parent) where T : Component, new() => Make(name, parent).AddComponent<T>();

    // Sets a field the way the inspector does, private [SerializeField] ones too.
    static void Set(object target, string field, object value) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Each call is one frame of 1/60 second; every other timing in Command is counted in these
    /// frames.
    /// </summary>
    public void Frame() => PlayerLoop.Frame(1f / 60f);

    // Carries out one typed command, then lets at least one frame pass as a player would.
    public void Command(string line)
    {
        // Empty entries are dropped, so repeated spaces do not matter; argument is every word
        // after the command, joined by single spaces.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string argument = string.Join(" ", words.Skip(1));
        // A word after the command maps to a Key only if it is a single ASCII letter, in either
        // case, so press a B gives Key.A and Key.B; any other word gives Key.None, which makes the
        // press guard fail.
        Key[] keys = words.Skip(1).Select(word => word.Length == 1 && char.IsAsciiLetter(word[0]) ? Enum.Parse<Key>(word, true) : Key.None).ToArray();
        // An empty line gives null here and, like any command whose when-guard fails, reaches
        // default and prints the usage.
        switch (words.FirstOrDefault())
        {
            case "add" when words.Length > 1:
                // The label is created before AddPlayer and named after the next player number, so
                // with two players it is Player3; if the controller returns null the label is
                // destroyed again.
                TMP_Text label = Add<TMP_Text>("Player" + (gameController.players.Length + 1), startupUI);
                if (gameController.AddPlayer(label, argument) == null)
                {
                    Console.WriteLine("refused: the game is full");
                    Object.Destroy(label.gameObject);
                }
                break;
            case "rename" when words.Length > 2 && int.TryParse(words[1], out int index):
                gameController.SetPlayerName(index, string.Join(" ", words.Skip(2)));
                break;
            // The slider clamps and, for the player count, rounds the number; listeners hear of it
            // only if the stored value changes.
            case "players" when float.TryParse(argument, out float count):
                playerCountSlider.value = count;
                break;
            case "maxscore" when float.TryParse(argument, out float score):
                maxScoreSlider.value = score;
                break;
            case "start":
                gameController.StartGame();
                break;
            case "hover":
                startButton.OnPointerEnter(new PointerEventData());
                break;
            case "leave":
                startButton.OnPointerExit(new PointerEventData());
                break;
            case "click":
                startButton.OnPointerClick(new PointerEventData());
                break;
            // The keys are pressed for one frame and released before the closing frame below, so a
            // script sees wasPressedThisFrame in the first and wasReleasedThisFrame in the second.
            case "press" when keys.Length > 0 && !keys.Contains(Key.None):
                Array.ForEach(keys, Keyboard.current.Press);
                Frame();
                Array.ForEach(keys, Keyboard.current.Release);
                break;
            case "wait" when float.TryParse(argument, out float seconds):
                // Together with the closing frame this passes ceil(seconds × 60) frames, and at
                // least one: wait 1 runs 59 frames here plus 1, wait 0.5 runs 29 plus 1, and wait
                // 0 runs only the closing one.
                for (int frame = 1; frame < seconds * 60f; frame++)
                {
                    Frame();
                }
                break;
            case "reset":
                gameController.ResetGame();
                break;
            case "quit":
                quit.ShowQuitConfirmation();
                break;
            case "yes":
            case "no":
                // GUILayout.Button returns true while GUI.clicked equals its caption, so the
                // dialog drawn in the next frame sees Yes or No as pressed.
                GUI.clicked = words[0] == "yes" ? "Yes" : "No";
                Frame();
                break;
            case "cancel":
                quit.CancelQuit();
                break;
            default:
                Console.WriteLine(Usage);
                break;
        }

        // Every command, even a refused or unknown one, ends with this frame.
        Frame();
    }

    /// <summary>
    /// Only active hands are returned, in no set order.
    /// </summary>
    public static hand_controller[] Hands() => Object.FindObjectsByType<hand_controller>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

    // The speed level is the one whose particles play.
    public static int Level(hand_controller hand) => Array.FindLastIndex(new[] { hand.level1Particles, hand.level2Particles, hand.level3Particles }, particles => particles.isPlaying) + 1;

    public void Show()
    {
        Console.WriteLine($"StartupUI {(startupUI.activeSelf ? "shown" : "hidden")}, WinnerUI {(winnerUI.activeSelf ? "shown" : "hidden")}, start button scale {startButton.transform.localScale}");
        foreach (TMP_Text label in Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            // Labels whose parent is a hand are skipped here and printed on that hand's line
            // below.
            if (label.transform.parent.GetComponent<hand_controller>() == null)
            {
                Console.WriteLine($"  {label.gameObject.name}: {label.text}");
            }
        }

        foreach (hand_controller hand in Hands())
        {
            // Only active labels are listed, and a label's colour is printed only when any of its
            // components differs from white.
            var labels = hand.gameObject.GetComponentsInChildren<TMP_Text>(false).Select(label => label.color.Equals(Color.white) ? label.text : label.text + " " + label.color);
            // ElementAtOrDefault gives null for a playerNumber with no matching player, and the
            // score then prints empty; the 0.## format prints 2.5 as 2.5 and 3 as 3.
            Console.WriteLine($"  hand {hand.playerNumber} at {hand.transform.position}, score {gameController.players.ElementAtOrDefault(hand.playerNumber - 1)?.score:0.##}, level {Level(hand)}: {string.Join(" | ", labels)}");
        }

        // Printed only when the last frame drew a GUI window or control.
        if (GUI.drawn.Count > 0)
        {
            Console.WriteLine("  dialog: " + string.Join(" | ", GUI.drawn));
        }
    }
}
