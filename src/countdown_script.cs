/*
 * Shows a five-second countdown, then removes itself and raises Completed, which GameController
 * uses to unlock hand input.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class countdown_script : MonoBehaviour
{
    [SerializeField]
    private TMP_Text countdownText;

    public event Action Completed;

    void Start()
    {
        StartCoroutine(Countdown());
    }

    IEnumerator Countdown()
    {
        for (int remaining = 5; remaining > 0; remaining--)
        {
            countdownText.text = remaining.ToString();
            // Real-time waits keep the countdown running even when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(1f);
        }

        Destroy(gameObject);
        Completed?.Invoke();
    }
}
