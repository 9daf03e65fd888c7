/*
 * Drives one player on a ring. Alternating presses of the player's two letter keys step it forward
 * and back along its facing, and each accepted press adds score through GameController. The time
 * between accepted presses sets a speed level from 0 to 3, which picks a particle effect and the
 * score per press. Levels drop at once when presses slow, but rise one step at a time after the
 * faster pace has been held for a set time. Input stays locked until ring_gizmo enables it after
 * the countdown, and locks again when any player wins.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.UI;

public class hand_controller : MonoBehaviour
{
    [SerializeField]
    private Color defaultColor = Color.white;
    [SerializeField]
    private Color pressedColor = Color.green;
    [SerializeField]
    private TMP_Text text;
    [SerializeField]
    private TMP_Text button1Text;
    [SerializeField]
    private TMP_Text button2Text;
    [SerializeField]
    private float fadeDuration = 0.5f;
    public float movementDistance = 1f;
    /// <summary>
    /// GetSpeedLevel checks these limits from level 3 down, so they are expected to shrink from
    /// level 1 to level 3; with the defaults an interval of 0.5 s is level 2 and 6 s is level 0.
    /// </summary>
    [Tooltip("Slowest accepted press interval for Level 1; slower intervals disable all effects.")]
    [Range(0.1f, 10f)]
    public float level1MaxInterval = 5f;
    [Tooltip("Slowest accepted press interval for Level 2.")]
    [Range(0.05f, 5f)]
    public float level2MaxInterval = 1f;
    [Tooltip("Slowest accepted press interval for Level 3.")]
    [Range(0.01f, 2f)]
    public float level3MaxInterval = 0.2f;
    /// <summary>
    /// Each promotion time is measured from the first press that qualified for the next level, so
    /// with the defaults a steady 0.1 s pace climbs from 0 to 3 in about 6 s.
    /// </summary>
    [Tooltip("Time spent moving fast enough for Level 1 before it activates.")]
    [Range(0.1f, 10f)]
    public float level1MinTimeAtPreviousLevel = 2f;
    [Tooltip("Time spent moving fast enough for Level 2 while at Level 1 before it activates.")]
    [Range(0.1f, 10f)]
    public float level2MinTimeAtPreviousLevel = 2f;
    [Tooltip("Time spent moving fast enough for Level 3 while at Level 2 before it activates.")]
    [Range(0.1f, 10f)]
    public float level3MinTimeAtPreviousLevel = 2f;
    [Tooltip("Score awarded for each accepted button press at Level 0.")]
    [Range(0f, 10f)]
    public float level0ScorePerPress = 0.2f;
    [Tooltip("Score awarded for each accepted button press at Level 1.")]
    [Range(0f, 10f)]
    public float level1ScorePerPress = 0.3f;
    [Tooltip("Score awarded for each accepted button press at Level 2.")]
    [Range(0f, 10f)]
    public float level2ScorePerPress = 1f;
    [Tooltip("Score awarded for each accepted button press at Level 3.")]
    [Range(0f, 10f)]
    public float level3ScorePerPress = 5f;
    [Tooltip("Particle effect used when accepted alternating presses are 1 to 5 seconds apart.")]
    public ParticleSystem level1Particles;
    [Tooltip("Particle effect used when accepted alternating presses are 0.2 to 1 second apart.")]
    public ParticleSystem level2Particles;
    [Tooltip("Particle effect used when accepted alternating presses are 0.2 seconds or less apart.")]
    public ParticleSystem level3Particles;
    [Tooltip("Log accepted press intervals and speed levels to the Unity Console.")]
    public bool showSpeedDebug;
    public GameObject button1Object;
    public GameObject button2Object;
    public int playerNumber;
    /// <summary>
    /// -1 means no level applied yet, so Awake's SetParticleLevel(0) sees a change and stops all
    /// three effects.
    /// </summary>
    private int activeParticleLevel = -1;

    // Private variables
    private Camera mainCamera;
    private GameController gameController; // Reference to the GameController script
    private Key firstButtonKey;
    private Key secondButtonKey;
    /// <summary>
    /// Starts at Key.None, so the first press of either parsed key is accepted; after that only the
    /// other key counts.
    /// </summary>
    private Key lastPressedButtonKey;
    /// <summary>
    /// Locked from creation until SetInputEnabled(true); DisableButtons locks it again on a win.
    /// </summary>
    private bool controlsDisabled = true;
    private float lastAcceptedPressTime;
    private bool hasPreviousAcceptedPress;
    /// <summary>
    /// Time of the first press that qualified for promotionTargetLevel; meaningful only while
    /// isPromotionPending is true.
    /// </summary>
    private float promotionStartTime;
    private bool isPromotionPending;
    private int promotionTargetLevel;
    private bool isSubscribedToPlayerWon;
    /// <summary>
    /// -1 means no fade in progress; otherwise it holds the seconds since the key was released.
    /// </summary>
    private float button1FadeTime = -1f;
    private float button2FadeTime = -1f;

    void Awake()
    {
        SetParticleLevel(0);
    }

    // Start is called before the first frame update
    void Start()
    {
        // The 1-based number follows this transform's position among its siblings and selects the
        // entry at playerNumber - 1 in GameController.players.
        playerNumber = transform.GetSiblingIndex() + 1;

        gameController = FindFirstObjectByType<GameController>(); // Get the GameController instance
        gameController.PlayerWon += DisableButtons;
        isSubscribedToPlayerWon = true;

        var player = gameController.players[playerNumber - 1];
        text.text = player.playerName;
        button1Text.text = player.firstKey.ToString();
        button2Text.text = player.secondKey.ToString();
        // Letter KeyCode names such as A parse by name into the Input System Key enum; when
        // parsing fails the key stays Key.None and is ignored in Update and UpdateButtonColor.
        System.Enum.TryParse(player.firstKey.ToString(), true, out firstButtonKey);
        System.Enum.TryParse(player.secondKey.ToString(), true, out secondButtonKey);
        button1Text.color = defaultColor;
        button2Text.color = defaultColor;
        mainCamera = Camera.main;
        // Point the name label at the camera and flip it 180 degrees so its text reads correctly
        // from the camera.
        text.transform.LookAt(mainCamera.transform.position, mainCamera.transform.up);
        text.transform.Rotate(0, 180, 0);

        // Covers a hand spawned after the round already has a winner, which would have missed the
        // PlayerWon event.
        if (gameController.winningPlayer != null)
        {
            DisableButtons(gameController.winningPlayer);
        }
    }

    void OnDestroy()
    {
        // Unsubscribe so the controller's event does not keep calling a destroyed hand.
        if (isSubscribedToPlayerWon && gameController != null)
        {
            gameController.PlayerWon -= DisableButtons;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Returning here also freezes the key label colors while locked.
        if (controlsDisabled)
        {
            return;
        }

        // Move forward or backward when the configured keyboard keys alternate.
        Keyboard keyboard = Keyboard.current;
        if (keyboard != null)
        {
            bool firstKeyPressed = firstButtonKey != Key.None && keyboard[firstButtonKey].wasPressedThisFrame;
            bool secondKeyPressed = secondButtonKey != Key.None && keyboard[secondButtonKey].wasPressedThisFrame;

            // Ignore presses of both keys in the same frame.
            if (firstKeyPressed != secondKeyPressed)
            {
                Key pressedKey = firstKeyPressed ? firstButtonKey : secondButtonKey;
                // Repeating the same key is ignored, so only alternation moves the player and
                // scores.
                if (pressedKey != lastPressedButtonKey)
                {
                    // The first key steps forward and the second steps back by the same distance,
                    // so each pair of presses returns to the starting point.
                    float direction = firstKeyPressed ? 1f : -1f;
                    transform.position += transform.forward * movementDistance * direction;
                    lastPressedButtonKey = pressedKey;
                    UpdateParticleLevel();
                    // The score uses the level set by UpdateParticleLevel just above, so the press
                    // that triggers a promotion already earns the higher amount.
                    gameController.AddPlayerScore(playerNumber - 1, GetScorePerPress());
                }
            }
        }

        // Fall back to Level 0 when the player slows below level 1.
        if (hasPreviousAcceptedPress && Time.time - lastAcceptedPressTime > level1MaxInterval)
        {
            // hasPreviousAcceptedPress stays true, so the next press is measured from the old
            // press time and also rates as level 0.
            SetParticleLevel(0);
            ResetPromotionProgress();
        }

        UpdateButtonColor(button1Text, firstButtonKey, ref button1FadeTime);
        UpdateButtonColor(button2Text, secondButtonKey, ref button2FadeTime);
    }

    /// <summary>
    /// Subscribed to PlayerWon, so every hand locks and hides its key buttons as soon as any player
    /// wins.
    /// </summary>
    public void DisableButtons(GameController.PlayerData winner)
    {
        controlsDisabled = true;
        if (button1Object != null)
        {
            button1Object.SetActive(false);
        }
        if (button2Object != null)
        {
            button2Object.SetActive(false);
        }
    }

    public void SetInputEnabled(bool enabled)
    {
        controlsDisabled = !enabled;
    }

    /// <summary>
    /// The first accepted press only records its time, since there is no interval yet. After that,
    /// a slower pace demotes straight to its level. A faster pace aims only at the next level up
    /// and promotes once that target has been held for its promotion time. An equal pace cancels
    /// any pending promotion.
    /// </summary>
    private void UpdateParticleLevel()
    {
        float now = Time.time;
        bool hadPreviousAcceptedPress = hasPreviousAcceptedPress;

        if (hadPreviousAcceptedPress)
        {
            float pressInterval = now - lastAcceptedPressTime;
            int speedLevel = GetSpeedLevel(pressInterval);

            if (showSpeedDebug)
            {
                float pressesPerSecond = pressInterval > 0f ? 1f / pressInterval : 0f;
                Debug.Log($"Player {playerNumber} press interval: {pressInterval:F2}s ({pressesPerSecond:F2} presses/s), eligible level: {speedLevel}, active level: {activeParticleLevel}", this);
            }

            if (speedLevel < activeParticleLevel)
            {
                SetParticleLevel(speedLevel);
                ResetPromotionProgress();
            }
            else if (speedLevel > activeParticleLevel)
            {
                int nextLevel = activeParticleLevel + 1;
                // The timer restarts only when no promotion is pending or the target changed, so
                // consecutive qualifying presses keep adding time.
                if (!isPromotionPending || promotionTargetLevel != nextLevel)
                {
                    promotionStartTime = now;
                    promotionTargetLevel = nextLevel;
                    isPromotionPending = true;
                }

                // Checked only on presses: with a 2 s requirement and presses 0.5 s apart, the
                // promotion lands on the press at or after the 2 s mark.
                if (now - promotionStartTime >= GetPromotionDuration(nextLevel))
                {
                    SetParticleLevel(nextLevel);
                    ResetPromotionProgress();
                }
            }
            else
            {
                ResetPromotionProgress();
            }
        }

        lastAcceptedPressTime = now;
        hasPreviousAcceptedPress = true;

        if (showSpeedDebug && !hadPreviousAcceptedPress)
        {
            Debug.Log($"Player {playerNumber}: waiting for another alternating press to measure speed.", this);
        }
    }

    private int GetSpeedLevel(float pressInterval)
    {
        if (pressInterval <= level3MaxInterval)
        {
            return 3;
        }

        if (pressInterval <= level2MaxInterval)
        {
            return 2;
        }

        if (pressInterval <= level1MaxInterval)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Levels 2 and 1 have their own times; level 3 and any other value use
    /// level3MinTimeAtPreviousLevel.
    /// </summary>
    private float GetPromotionDuration(int level)
    {
        switch (level)
        {
            case 2:
                return level2MinTimeAtPreviousLevel;
            case 1:
                return level1MinTimeAtPreviousLevel;
            default:
                return level3MinTimeAtPreviousLevel;
        }
    }

    private float GetScorePerPress()
    {
        switch (activeParticleLevel)
        {
            case 1:
                return level1ScorePerPress;
            case 2:
                return level2ScorePerPress;
            case 3:
                return level3ScorePerPress;
            default:
                return level0ScorePerPress;
        }
    }

    private void ResetPromotionProgress()
    {
        isPromotionPending = false;
        promotionTargetLevel = 0;
    }

    /// <summary>
    /// Switching level stops the other effects, clears their particles and plays the chosen one;
    /// level 0 and unknown levels play nothing. Calling with the current level only restarts its
    /// effect if it has stopped.
    /// </summary>
    private void SetParticleLevel(int level)
    {
        ParticleSystem particlesToPlay = level switch
        {
            1 => level1Particles,
            2 => level2Particles,
            3 => level3Particles,
            _ => null
        };

        if (activeParticleLevel == level)
        {
            if (particlesToPlay != null && !particlesToPlay.isPlaying)
            {
                particlesToPlay.Play(true);
            }

            return;
        }

        StopParticlesUnlessSelected(level1Particles, particlesToPlay);
        StopParticlesUnlessSelected(level2Particles, particlesToPlay);
        StopParticlesUnlessSelected(level3Particles, particlesToPlay);

        if (particlesToPlay != null && !particlesToPlay.isPlaying)
        {
            particlesToPlay.Play(true);
        }

        activeParticleLevel = level;
    }

    private void StopParticlesUnlessSelected(ParticleSystem particles, ParticleSystem selectedParticles)
    {
        if (particles != null && particles != selectedParticles)
        {
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    /// <summary>
    /// Pressing sets pressedColor and cancels any fade, and releasing starts a fade back to
    /// defaultColor. With fadeDuration 0.5, the label is halfway between the two colors 0.25 s
    /// after release. A zero or negative duration snaps straight to defaultColor. Any press of the
    /// key changes the color, including presses that were not accepted.
    /// </summary>
    private void UpdateButtonColor(TMP_Text label, Key key, ref float fadeTime)
    {
        if (key == Key.None)
        {
            return;
        }

        Keyboard keyboard = Keyboard.current;
        if (keyboard != null)
        {
            if (keyboard[key].wasPressedThisFrame)
            {
                label.color = pressedColor;
                fadeTime = -1f;
            }

            if (keyboard[key].wasReleasedThisFrame)
            {
                fadeTime = 0f;
            }
        }

        if (fadeTime < 0f)
        {
            return;
        }

        if (fadeDuration <= 0f)
        {
            label.color = defaultColor;
            fadeTime = -1f;
            return;
        }

        fadeTime += Time.deltaTime;
        label.color = Color.Lerp(pressedColor, defaultColor, fadeTime / fadeDuration);
        if (fadeTime >= fadeDuration)
        {
            fadeTime = -1f;
        }
    }
}
