/*
 * Drives the game through a Scene helper's text commands (add, start, wait, press, click, reset,
 * quit and others) and checks the controller's players, scores, hands, countdown and UI
 * afterwards. xUnit builds a new GameTests, and with it a new Scene, for each test. Small helpers
 * turn intentions into commands: Key builds a press of one player's first or second key, Play adds
 * players, starts and waits out the countdown, and Alternate keeps the first player's keys
 * alternating across calls through the presses field. Output captures everything written to
 * standard output and error while an action runs, so tests can assert on logged messages.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// One class, so that the tests, which share the stand-in's static scene, run one at a time, each on a fresh scene.
public class GameTests
{
    readonly Scene scene = new Scene();
    /// <summary>
    /// Counts the first player's presses across all Alternate calls so the alternation carries on
    /// where the previous call stopped; even counts press the first key, odd counts the second.
    /// </summary>
    int presses;

    GameController game => scene.gameController;

    void Do(params string[] commands) => Array.ForEach(commands, scene.Command);

    /// <summary>
    /// Gives null once no active countdown_script is left, because the search skips inactive
    /// objects and destroyed ones are gone from the scene.
    /// </summary>
    static string Countdown() => Object.FindFirstObjectByType<countdown_script>()?.GetComponent<TMP_Text>().text;

    static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

    string Key(int player, bool first) => "press " + (first ? game.players[player].firstKey : game.players[player].secondKey);

    void Play(params string[] names)
    {
        Do(names.Select(name => "add " + name).ToArray());
        // The countdown shows 5 down to 1 a second apart, so 5.1 seconds passes all five steps
        // with a small margin and leaves the hands taking input.
        Do("start", "wait 5.1");
    }

    // Presses the first player's keys in turn, each press after the gap.
    void Alternate(int count, string gap)
    {
        for (int i = 0; i < count; i++)
        {
            // With presses at 0 the first key is pressed and presses becomes 1; the next call then
            // presses the second key.
            Do("wait " + gap, Key(0, presses++ % 2 == 0));
        }
    }

    static string Output(Action action)
    {
        StringWriter output = new StringWriter();
        TextWriter standardOutput = Console.Out, standardError = Console.Error;
        // Error output goes to the same writer, so logged errors and exceptions the engine layer
        // prints are captured together with ordinary log lines; the finally block restores both
        // writers even if the action throws.
        Console.SetOut(output);
        Console.SetError(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(standardOutput);
            Console.SetError(standardError);
        }

        return output.ToString();
    }

    [Fact]
    public void PlayerCountSliderSetsHowManyPlayInWholeNumbers()
    {
        Do("players 3");
        Assert.Equal(3, game.playerCount);
        // 4.6 is rounded to 5, and the next step shows 12 is held at 10.
        Do("players 4.6");
        Assert.Equal(5, game.playerCount);
        Do("players 12");
        Assert.Equal(10, game.playerCount);
    }

    [Fact]
    public void MaxScoreIsTheValueOfTheSliderFoundInTheStartupUI()
    {
        Assert.Same(scene.maxScoreSlider, game.maxScoreSlider);
        Do("maxscore 7", "start");
        Assert.Equal(7f, game.maxScore);

        // A slider at Unity's default minimum of zero keeps the score to win above zero.
        scene.maxScoreSlider.minValue = 0f;
        Do("maxscore 0", "start");
        Assert.Equal(0.01f, game.maxScore);
    }

    [Fact]
    public void MaxScoreSliderIsLeftUnusedWhenTwoCandidatesOrTheSameAsPlayerCount()
    {
        // The controller is switched off and on again so that its slider check runs anew on the
        // changed setup; the message is produced by the re-enabling.
        game.gameObject.SetActive(false);
        game.maxScoreSlider = null;
        // A second slider under the startup UI gives two candidates, so no slider is picked and
        // the reference stays null.
        new GameObject("Extra").AddComponent<Slider>().transform.SetParent(scene.startupUI.transform);
        Assert.Contains("multiple sliders", Output(() => game.gameObject.SetActive(true)));
        Assert.Null(game.maxScoreSlider);

        game.gameObject.SetActive(false);
        // Pointing the max-score slider at the player-count slider is rejected, so after "maxscore
        // 7" the score to win is still 100.
        game.maxScoreSlider = scene.playerCountSlider;
        Assert.Contains("must reference different", Output(() => game.gameObject.SetActive(true)));
        Do("maxscore 7", "players 3", "start");
        Assert.Equal(100f, game.maxScore);
    }

    [Fact]
    public void AddPlayerAddsUpToTenNamedPlayersAndSetPlayerNameIgnoresABadIndex()
    {
        Do(Enumerable.Range(1, 10).Select(n => "add P" + n).ToArray());
        Assert.Equal(10, game.players.Length);
        Assert.Equal(10f, scene.playerCountSlider.value);
        Assert.Equal("P10", game.players[9].playerNameText.text);
        // With ten players already present, AddPlayer returns null and the array keeps ten
        // entries.
        Assert.Null(game.AddPlayer(null, "Kim"));
        Assert.Equal(10, game.players.Length);

        // Indices are zero-based, so for ten players only 0 to 9 exist; index 10 and index -1
        // change nothing, and index 1 is the second player.
        Do("rename 1 Bea", "rename 10 X", "rename -1 X");
        Assert.Equal("Bea", game.players[1].playerName);
        Assert.Equal("Bea", game.players[1].playerNameText.text);
        Assert.DoesNotContain(game.players, player => player.playerName == "X");
    }

    [Fact]
    public void StartCreatesTheCookieAndSpawnsEachPlayersHandAroundTheRing()
    {
        Do("add Ann", "add Bob", "add Cy", "start");
        ring_gizmo ring = Object.FindFirstObjectByType<ring_gizmo>();
        Vector3 centre = ring.transform.position;
        // The cookie sits at the position of the ring's parent, not at an offset from it.
        Assert.Equal(0f, Distance(game.cookiePosition, ring.transform.parent.position), 3);
        Assert.False(scene.startupUI.activeSelf);
        Assert.Equal("5", Countdown());

        var keys = game.players.SelectMany(player => new[] { player.firstKey, player.secondKey }).ToList();
        // Three players with two keys each need six different letters, all between A and Z.
        Assert.Equal(6, keys.Distinct().Count());
        Assert.All(keys, key => Assert.InRange(key, KeyCode.A, KeyCode.Z));

        void AssertHandsAroundTheRing()
        {
            hand_controller[] hands = Scene.Hands();
            Assert.Equal(new[] { 1, 2, 3 }, hands.Select(hand => hand.playerNumber).OrderBy(number => number));
            Vector3 sum = hands.Aggregate(new Vector3(0f, 0f, 0f), (total, hand) => total + hand.transform.position);
            // The three hand positions add up to three times the centre, so their average lies at
            // the ring's centre.
            Assert.Equal(0f, Distance(centre * 3f, sum), 3);
            foreach (hand_controller hand in hands)
            {
                Assert.Equal(2f, Distance(centre, hand.transform.position), 3);
                // Each hand is 2 units from the centre and faces it: moving 2 units along its
                // forward vector lands on the centre.
                Assert.Equal(0f, Distance(centre, hand.transform.position + hand.transform.forward * 2f), 3);
                GameController.PlayerData player = game.players[hand.playerNumber - 1];
                string[] labels = hand.gameObject.GetComponentsInChildren<TMP_Text>(false).Select(label => label.text).ToArray();
                // The active labels under a hand are, in tree order, the player's name, then the
                // first key, then the second key.
                Assert.Equal(new[] { player.playerName, player.firstKey.ToString(), player.secondKey.ToString() }, labels);
            }
        }

        AssertHandsAroundTheRing();

        // A destroyed hand other than the last is spawned again in its own slot when its root is switched on again.
        Object.Destroy(Scene.Hands().First(hand => hand.playerNumber == 2).gameObject);
        Do("wait 0.1");
        ring.transform.parent.gameObject.SetActive(false);
        ring.transform.parent.gameObject.SetActive(true);
        Do("wait 0.1");
        AssertHandsAroundTheRing();
    }

    [Fact]
    public void StartButtonObjectPulsesUnderThePointerAndStartsTheArenaOnClick()
    {
        Do("add Ann", "add Bob", "hover", "wait 0.2");
        // After 0.2 seconds under the pointer the button has grown beyond 1.05 of its size;
        // leaving puts it back at exactly 1.
        Assert.True(scene.startButton.transform.localScale.x > 1.05f);
        Do("leave");
        Assert.Equal(1f, scene.startButton.transform.localScale.x);

        Do("click");
        Assert.False(scene.startupUI.activeSelf);
        Assert.True(scene.arena.activeSelf);
        // Each hand hangs under an intermediate object whose parent is the arena.
        Assert.All(Scene.Hands(), hand => Assert.Same(scene.arena.transform, hand.transform.parent.parent));
        Assert.Equal(2, Scene.Hands().Length);
        Assert.Equal("5", Countdown());
    }

    [Fact]
    public void CountdownShowsFiveToOneASecondApartThenTurnsTheHandsInputOn()
    {
        Do("add Ann", "start");
        // Presses made during the countdown score nothing.
        Do(Key(0, true), Key(0, false));
        Assert.Equal(0f, game.players[0].score);
        foreach (string shown in new[] { "5", "4", "3", "2", "1" })
        {
            Assert.Equal(shown, Countdown());
            Do("wait 1.01");
        }

        Assert.Null(Countdown());
        Do(Key(0, true));
        // The first press after the countdown scores 0.2.
        Assert.Equal(0.2f, game.players[0].score, 3);
    }

    [Fact]
    public void AlternatingKeysMoveTheHandAndScoreButRepeatsAndBothAtOnceCountNothing()
    {
        Play("Ann", "Bob");
        Transform hand = Scene.Hands()[0].transform;
        Vector3 start = hand.position, forward = hand.forward;
        TMP_Text label = Scene.Hands()[0].button1Object.GetComponent<TMP_Text>();

        Do(Key(0, true));
        // A first-key press moves the hand one unit forward and turns its first label green; a
        // following second-key press brings the hand back to the start.
        Assert.Equal(0f, Distance(start + forward, hand.position), 3);
        Assert.Equal(0.2f, game.players[0].score, 3);
        Assert.True(label.color.r < 0.1f && label.color.g == 1f);

        // Repeating the same key, or pressing both keys in one command, adds nothing, so the score
        // stays at 0.2.
        Do(Key(0, true), "press " + game.players[0].firstKey + " " + game.players[0].secondKey);
        Assert.Equal(0.2f, game.players[0].score, 3);

        Do(Key(0, false));
        Assert.Equal(0f, Distance(start, hand.position), 3);
        Assert.Equal(0.4f, game.players[0].score, 3);
        Assert.Equal(0f, game.players[1].score);

        Do("wait 0.5");
        Assert.Equal(Color.white, label.color);
    }

    [Fact]
    public void SpeedLevelRisesOneStepAfterItsSetTimeAtTheLevelBelowWithThatLevelsScore()
    {
        Play("Ann");
        hand_controller hand = Scene.Hands()[0];
        // This first press sets the rhythm. At 0.15 seconds apart, each level's first press scores
        // 0.2, 0.3, 1 and 5 in turn. After nine presses at a level it is unchanged, and after
        // twelve it is one higher.
        Alternate(1, "0.15");
        float[] scorePerPress = { 0.2f, 0.3f, 1f, 5f };
        for (int level = 0; level < 3; level++)
        {
            float before = game.players[0].score;
            Alternate(1, "0.15");
            Assert.Equal(scorePerPress[level], game.players[0].score - before, 3);
            Alternate(8, "0.15");
            Assert.Equal(level, Scene.Level(hand));
            Alternate(3, "0.15");
            Assert.Equal(level + 1, Scene.Level(hand));
        }

        float last = game.players[0].score;
        Alternate(1, "0.15");
        Assert.Equal(5f, game.players[0].score - last, 3);
    }

    [Fact]
    public void SpeedLevelDropsAtOnceWhenSlowerAndToZeroWithoutAPressForLevel1MaxInterval()
    {
        Play("Ann");
        hand_controller hand = Scene.Hands()[0];
        // Thirty-seven presses are 1 + 3 × 12, enough to climb from level 0 to level 3 at the
        // previous test's pace.
        Alternate(37, "0.15");
        Assert.Equal(3, Scene.Level(hand));
        // A single slower press drops the level at once: a 0.5 s gap takes it from 3 to 2, and a 2
        // s gap from 2 to 1.
        Alternate(1, "0.5");
        Assert.Equal(2, Scene.Level(hand));
        Alternate(1, "2");
        Assert.Equal(1, Scene.Level(hand));
        // The drop to zero comes between 4.9 and 5.1 seconds after the last press.
        Do("wait 4.9");
        Assert.Equal(1, Scene.Level(hand));
        Do("wait 0.2");
        Assert.Equal(0, Scene.Level(hand));
    }

    [Fact]
    public void FirstToReachMaxScoreWinsAndEveryHandStops()
    {
        Do("maxscore 1");
        Play("Ann", "Bob");
        Do(Key(0, true));
        // Ann's one press leaves her at 0.2; Bob's five alternating presses of 0.2 each reach the
        // target of 1 and he wins.
        string log = Output(() => Do(Key(1, true), Key(1, false), Key(1, true), Key(1, false), Key(1, true)));

        Assert.Contains("Bob wins with a score of 1.", log);
        Assert.True(scene.winnerUI.activeSelf);
        Assert.Equal("Bob", scene.winnerUI.GetComponentInChildren<TMP_Text>(false).text);
        Assert.All(Scene.Hands(), hand => Assert.False(hand.button1Object.activeSelf || hand.button2Object.activeSelf));

        // Presses after the win change no score.
        Do(Key(0, false), Key(1, false));
        Assert.Equal(0.2f, game.players[0].score, 3);
        Assert.Equal(1f, game.players[1].score);
    }

    [Fact]
    public void ResetRemovesTheGameAndItsCountdownAndANewGameCanStart()
    {
        Do("maxscore 1");
        Play("Ann");
        // Five alternating presses of 0.2 reach the target of 1, so the reset follows a finished
        // game.
        Do(Key(0, true), Key(0, false), Key(0, true), Key(0, false), Key(0, true), "reset");

        Assert.Null(Object.FindFirstObjectByType<ring_gizmo>());
        Assert.Empty(Scene.Hands());
        Assert.Equal(0f, game.players[0].score);
        Assert.False(scene.winnerUI.activeSelf);
        Assert.True(scene.startupUI.activeSelf);

        Do("start");
        Assert.Single(Scene.Hands());
        Assert.Equal("5", Countdown());
        // A reset during the countdown removes the countdown as well.
        Do("reset");
        Assert.Null(Countdown());
    }

    [Fact]
    public void QuitConfirmationClosesOnNoOrCancelAndQuitsOnYes()
    {
        Do("quit");
        // The dialog draws its title, its question and then its two buttons, in that order.
        Assert.Equal(new[] { "Quit Game", "Are you sure you want to quit?", "[Yes]", "[No]" }, GUI.drawn);
        Do("no");
        Assert.Empty(GUI.drawn);
        Do("quit", "cancel");
        Assert.Empty(GUI.drawn);
        Assert.False(Application.quitRequested);
        Do("quit", "yes");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void RingGizmoDrawsItsRadiusAsARedCircleOfSegments()
    {
        // A click starts the arena even with no players added.
        Do("click");
        Vector3 centre = scene.arena.GetComponentInChildren<ring_gizmo>(false).transform.position;
        Assert.Equal(64, Gizmos.lines.Count);
        Assert.All(Gizmos.lines, line => Assert.Equal(Color.red, line.color));
        Assert.All(Gizmos.lines, line => Assert.Equal(2f, Distance(centre, line.from), 3));
        // The 64 segments, each starting 2 units from the centre, close into a loop: the last
        // segment ends where the first begins.
        Assert.Equal(0f, Distance(Gizmos.lines[0].from, Gizmos.lines[63].to), 3);
    }
}
