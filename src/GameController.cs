/*
 * Runs the match flow: startup sliders set how many players take part and the score needed to win,
 * a start step hands each player a random pair of letter keys, and every ring under the game root
 * spawns its players. Their input is released when a countdown finishes. Scores are tracked until
 * the first player reaches maxScore, who is declared the winner and announced through PlayerWon. A
 * reset tears the round down and shows the startup screen again. playerCount comes from the slider
 * and is separate from the players array; it limits how many entries get keys and ring slots.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Upper bound for both the players array and playerCount; with two keys per player, 10 players
    /// use 20 of the 26 letters handed out in PrepareGameForStart.
    /// </summary>
    public const int MaximumPlayers = 10;

    [Serializable]
    public class PlayerData
    {
        public string playerNumber;
        public string playerName;
        public TMP_Text playerNameText;
        public KeyCode firstKey;
        public KeyCode secondKey;
        public float score;
    }

    /// <summary>
    /// Set from playerCountSlider, rounded and clamped to 0..MaximumPlayers; rings read it to
    /// decide how many players to spawn, and it can differ from players.Length.
    /// </summary>
    public int playerCount;
    /// <summary>
    /// Grown one entry at a time by AddPlayer; hand controllers and AddPlayerScore address entries
    /// by playerNumber - 1.
    /// </summary>
    public PlayerData[] players = new PlayerData[0];
    /// <summary>
    /// UpdateMaxScore keeps the same 0.01 floor when the value comes from the slider, so a slider
    /// at 0 still yields 0.01.
    /// </summary>
    [Min(0.01f)]
    public float maxScore = 100f;
    public GameObject winnerGameObject;
    public GameObject winner_ui_winning_player_name;
    public string winnerName;
    /// <summary>
    /// Any out-of-range index, including the -1 used between rounds, reads as no winner; only
    /// AddPlayerScore sets a valid index.
    /// </summary>
    public PlayerData winningPlayer
    {
        get
        {
            if (winningPlayerIndex < 0 || winningPlayerIndex >= players.Length)
            {
                return null;
            }

            return players[winningPlayerIndex];
        }
    }
    /// <summary>
    /// Raised once per round, when the first player reaches maxScore; hand controllers subscribe to
    /// lock their input.
    /// </summary>
    public event Action<PlayerData> PlayerWon;
    private TMP_Text winnerNameLabel;
    private int winningPlayerIndex = -1;
    public Slider playerCountSlider;
    public Slider maxScoreSlider;
    public GameObject startupUI;
    public GameObject cookiePrefab;
    public Vector3 cookiePosition;
    public GameObject countdownPrefab;
    public Transform countdownParent;
    /// <summary>
    /// Root created by the parameterless StartGame and reused on later starts until ResetGame
    /// destroys it.
    /// </summary>
    private GameObject activeGameInstance;
    private GameObject activeCountdown;

    private void Awake()
    {
        // The label is looked up once here; a missing TMP_Text only logs an error and leaves
        // winnerNameLabel null, which later steps skip.
        if (winner_ui_winning_player_name != null)
        {
            winnerNameLabel = winner_ui_winning_player_name.GetComponent<TMP_Text>();
            if (winnerNameLabel == null)
            {
                Debug.LogError("The winner_ui_winning_player_name object must have a TMP_Text component.", winner_ui_winning_player_name);
            }
        }

        if (winnerGameObject != null)
        {
            // Hidden at load so the winner screen appears only after AddPlayerScore declares a
            // winner.
            winnerGameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        // Whole numbers and a range clamped to 0..MaximumPlayers keep slider values valid player
        // counts, e.g. a slider set up as 0..12 becomes 0..10.
        playerCountSlider.wholeNumbers = true;
        playerCountSlider.minValue = Mathf.Clamp(playerCountSlider.minValue, 0f, MaximumPlayers);
        playerCountSlider.maxValue = Mathf.Clamp(playerCountSlider.maxValue, playerCountSlider.minValue, MaximumPlayers);
        playerCountSlider.onValueChanged.AddListener(UpdatePlayerCount);
        // Apply the current value right away, since the listener fires only on later changes.
        UpdatePlayerCount(playerCountSlider.value);

        // Without an assigned max score slider, use the one slider under startupUI other than the
        // player count slider; two or more candidates log an error and leave it unset.
        if (maxScoreSlider == null && startupUI != null)
        {
            Slider[] candidateSliders = startupUI.GetComponentsInChildren<Slider>(true);
            foreach (Slider candidateSlider in candidateSliders)
            {
                if (candidateSlider == playerCountSlider)
                {
                    continue;
                }

                if (maxScoreSlider != null)
                {
                    Debug.LogError("Assign Max Score Slider explicitly because multiple sliders besides Player Count Slider were found.", this);
                    maxScoreSlider = null;
                    break;
                }

                maxScoreSlider = candidateSlider;
            }
        }

        if (maxScoreSlider != null)
        {
            // One slider would drive both the player count and the win score, so the link is
            // dropped; returning here skips only the max score wiring.
            if (maxScoreSlider == playerCountSlider)
            {
                Debug.LogError("Max Score Slider and Player Count Slider must reference different UI sliders.", this);
                maxScoreSlider = null;
                return;
            }

            maxScoreSlider.interactable = true;
            maxScoreSlider.onValueChanged.AddListener(UpdateMaxScore);
            UpdateMaxScore(maxScoreSlider.value);
        }
    }

    private void OnDisable()
    {
        // Undo the listeners added in OnEnable so a disable and enable cycle does not register
        // them twice.
        playerCountSlider.onValueChanged.RemoveListener(UpdatePlayerCount);
        if (maxScoreSlider != null)
        {
            maxScoreSlider.onValueChanged.RemoveListener(UpdateMaxScore);
        }
    }

    /// <summary>
    /// Returns null once MaximumPlayers entries exist. The new entry gets a 1-based label (the
    /// third becomes Player3), its name is shown on the given label, and the slider is moved to the
    /// new array length, which passes through the slider's range and onValueChanged into
    /// playerCount.
    /// </summary>
    public PlayerData AddPlayer(TMP_Text playerNameText, string playerName = "")
    {
        if (players.Length >= MaximumPlayers)
        {
            return null;
        }

        PlayerData newPlayer = new PlayerData
        {
            playerNumber = string.Format("Player{0}", players.Length + 1),
            playerName = playerName,
            playerNameText = playerNameText
        };
        playerNameText.text = playerName;

        Array.Resize(ref players, players.Length + 1);
        players[players.Length - 1] = newPlayer;
        playerCountSlider.value = players.Length;
        return newPlayer;
    }

    /// <summary>
    /// Out-of-range indexes are ignored; a valid one updates both the stored name and its label.
    /// </summary>
    public void SetPlayerName(int playerIndex, string playerName)
    {
        if (playerIndex < 0 || playerIndex >= players.Length)
        {
            return;
        }

        PlayerData player = players[playerIndex];
        player.playerName = playerName;
        player.playerNameText.text = playerName;
    }

    /// <summary>
    /// Ignored once a winner exists, for bad indexes and for non-positive amounts. The score is
    /// capped at maxScore: with maxScore 100, a score of 98 plus 5 becomes 100 and that player
    /// wins. The winner index is stored before PlayerWon fires, so handlers already see
    /// winningPlayer.
    /// </summary>
    public void AddPlayerScore(int playerIndex, float amount)
    {
        if (winningPlayer != null || playerIndex < 0 || playerIndex >= players.Length || amount <= 0f)
        {
            return;
        }

        PlayerData player = players[playerIndex];
        player.score = Mathf.Min(player.score + amount, maxScore);

        if (player.score >= maxScore)
        {
            winningPlayerIndex = playerIndex;
            if (winnerGameObject != null)
            {
                winnerGameObject.SetActive(true);
            }
            winnerName = player.playerName;

            if (winner_ui_winning_player_name != null)
            {
                winner_ui_winning_player_name.SetActive(true);
            }

            if (winnerNameLabel != null)
            {
                winnerNameLabel.text = winnerName;
            }

            Debug.Log(string.Format("{0} wins with a score of {1}.", player.playerName, player.score), this);
            PlayerWon?.Invoke(player);
        }

    }

    /// <summary>
    /// Creates the root from cookiePrefab on first use and keeps it for later calls, then runs the
    /// shared start sequence on it.
    /// </summary>
    public void StartGame()
    {
        if (activeGameInstance == null)
        {
            activeGameInstance = Instantiate(cookiePrefab, cookiePosition, Quaternion.identity);
        }

        StartGame(activeGameInstance);
    }

    /// <summary>
    /// Keys are assigned before the root is activated, so hand controllers reading them in Start
    /// see this round's keys. Each ring spawns its players with input locked, and a new countdown
    /// replaces any earlier one; when it completes, input is enabled on these rings.
    /// </summary>
    public void StartGame(GameObject gameRoot)
    {
        PrepareGameForStart();
        startupUI.SetActive(false);
        gameRoot.SetActive(true);

        var rings = gameRoot.GetComponentsInChildren<ring_gizmo>(true);
        foreach (var ring in rings)
        {
            ring.SpawnPlayers();
            ring.SetHandInputEnabled(false);
        }

        Destroy(activeCountdown);

        activeCountdown = Instantiate(countdownPrefab, countdownParent, false);
        // The handler is attached right after Instantiate, before the countdown's Start begins its
        // coroutine, so the completion is not missed.
        activeCountdown.GetComponent<countdown_script>().Completed += () => SetHandInputEnabled(rings, true);
    }

    private void SetHandInputEnabled(ring_gizmo[] rings, bool enabled)
    {
        foreach (var ring in rings)
        {
            // Rings destroyed after the round started compare equal to null and are skipped.
            if (ring != null)
            {
                ring.SetHandInputEnabled(enabled);
            }
        }
    }

    /// <summary>
    /// Reads the max score slider again, then shuffles A through Z with a Fisher–Yates pass and
    /// gives player i the letters at positions 2i and 2i+1, so no two players share a key. With
    /// playerCount 3 and five entries in players, only the first three get new keys.
    /// </summary>
    public void PrepareGameForStart()
    {
        if (maxScoreSlider != null)
        {
            UpdateMaxScore(maxScoreSlider.value);
        }

        int activePlayerCount = Mathf.Min(playerCount, players.Length);
        List<KeyCode> alphabet = new List<KeyCode>();
        for (KeyCode letter = KeyCode.A; letter <= KeyCode.Z; letter++)
        {
            alphabet.Add(letter);
        }

        for (int i = alphabet.Count - 1; i > 0; i--)
        {
            int swapIndex = UnityEngine.Random.Range(0, i + 1);
            KeyCode temporary = alphabet[i];
            alphabet[i] = alphabet[swapIndex];
            alphabet[swapIndex] = temporary;
        }

        for (int i = 0; i < activePlayerCount; i++)
        {
            players[i].firstKey = alphabet[i * 2];
            players[i].secondKey = alphabet[i * 2 + 1];
        }
    }

    private void UpdateMaxScore(float sliderValue)
    {
        maxScore = Mathf.Max(0.01f, sliderValue);
    }
    
    /// <summary>
    /// Reverses StartGame. The countdown is destroyed so its Completed handler never runs, and
    /// every ring, inactive ones included, drops its spawned players. Scores return to zero, the
    /// winner state is cleared so AddPlayerScore accepts points again, and the startup screen
    /// returns.
    /// </summary>
    public void ResetGame()
    {
        if (activeCountdown != null)
        {
            // Deactivating before Destroy takes the object out of play at once, because Destroy
            // only takes effect at the end of the frame.
            activeCountdown.SetActive(false);
            Destroy(activeCountdown);
            activeCountdown = null;
        }

        var rings = FindObjectsByType<ring_gizmo>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var ring in rings)
        {
            ring.ClearSpawnedPlayers();
        }

        // Only the root created by the parameterless StartGame is tracked; a root passed to
        // StartGame(GameObject) stays in the scene.
        if (activeGameInstance != null)
        {
            activeGameInstance.SetActive(false);
            Destroy(activeGameInstance);
            activeGameInstance = null;
        }

        foreach (PlayerData player in players)
        {
            if (player != null)
            {
                player.score = 0f;
            }
        }

        winningPlayerIndex = -1;
        winnerName = string.Empty;

        if (winnerGameObject != null)
        {
            winnerGameObject.SetActive(false);
        }

        if (winner_ui_winning_player_name != null)
        {
            winner_ui_winning_player_name.SetActive(false);
        }

        if (winnerNameLabel != null)
        {
            winnerNameLabel.text = string.Empty;
        }
        
        if (startupUI != null)
        {
            startupUI.SetActive(true);
        }
    }


    /// <summary>
    /// A value of 3.6 becomes 4, and 12 becomes 10.
    /// </summary>
    private void UpdatePlayerCount(float sliderValue)
    {
        playerCount = Mathf.Clamp(Mathf.RoundToInt(sliderValue), 0, MaximumPlayers);
    }
}
