/*
 * Places one player prefab per player, as set by GameController.playerCount, evenly around a
 * circle in this object's local XZ plane, each facing the center. It keeps one slot per player so
 * that destroyed players can be respawned in place. A changed player count clears all players and
 * picks a new random starting angle. GameController calls SpawnPlayers, SetHandInputEnabled and
 * ClearSpawnedPlayers around each round, and the editor draws the circle as a red gizmo.
 */
using System.Collections.Generic;
using UnityEngine;

public class ring_gizmo : MonoBehaviour
{
    [SerializeField]
    private float radius = 2f;
    [SerializeField]
    private int segments = 64;
    [SerializeField]
    private GameObject prefab;
    private readonly List<GameObject> spawnedPlayers = new List<GameObject>();
    /// <summary>
    /// -1 means nothing is spawned for any count, so the next SpawnPlayers rebuilds from scratch.
    /// </summary>
    private int spawnedPlayerCount = -1;
    /// <summary>
    /// Keeps OnEnable from spawning before Start on the first activation; later enables respawn.
    /// </summary>
    private bool hasStarted;
    private float startingAngle;

    private void Start()
    {
        hasStarted = true;
        SpawnPlayers();
    }

    private void OnEnable()
    {
        // When the game is reused, spawn again after the controller reactivates this root.
        if (hasStarted)
        {
            SpawnPlayers();
        }
    }

    public void SpawnPlayers()
    {
        int numberOfPlayers = FindFirstObjectByType<GameController>().playerCount;

        // Calls with an unchanged count only fill empty slots, so Start, OnEnable and StartGame
        // can all call this without creating duplicates.
        if (spawnedPlayerCount != numberOfPlayers)
        {
            ClearSpawnedPlayers();
            spawnedPlayerCount = numberOfPlayers;
            startingAngle = Random.Range(0f, Mathf.PI * 2f);
        }

        // Spawn players that are missing or have been destroyed, each in its own slot.
        for (int playerIndex = 0; playerIndex < numberOfPlayers; playerIndex++)
        {
            if (playerIndex == spawnedPlayers.Count)
            {
                spawnedPlayers.Add(null);
            }

            if (spawnedPlayers[playerIndex] == null)
            {
                SpawnPlayer(playerIndex, numberOfPlayers);
            }
        }
    }

    private void SpawnPlayer(int playerIndex, int spawnCount)
    {
        // Space every player evenly around the ring, facing its center.
        float angle = startingAngle + (playerIndex / (float)spawnCount) * Mathf.PI * 2f;
        // With 4 players the angles are the start angle plus 0, 90, 180 and 270 degrees.
        Vector3 playerPosition = GetPointOnCircle(angle);
        Quaternion playerRotation = Quaternion.LookRotation(transform.position - playerPosition, transform.up);
        GameObject player = Instantiate(prefab, playerPosition, playerRotation, transform);
        // Matching the sibling index to the slot keeps children in slot order.
        player.transform.SetSiblingIndex(playerIndex);
        spawnedPlayers[playerIndex] = player;
    }

    public void ClearSpawnedPlayers()
    {
        foreach (GameObject player in spawnedPlayers)
        {
            if (player != null)
            {
                // Deactivated first because Destroy only completes at the end of the frame.
                player.SetActive(false);
                Destroy(player);
            }
        }

        spawnedPlayers.Clear();
        spawnedPlayerCount = -1;
    }

    public void SetHandInputEnabled(bool enabled)
    {
        foreach (GameObject player in spawnedPlayers)
        {
            if (player == null)
            {
                continue;
            }

            // The search includes inactive children, so a hand under an inactive child still gets
            // its lock state.
            hand_controller handController = player.GetComponentInChildren<hand_controller>(true);
            if (handController != null)
            {
                handController.SetInputEnabled(enabled);
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Vector3 firstPoint = GetPointOnCircle(0f);
        for (int i = 1; i <= segments; i++)
        {
            float angle = (i / (float)segments) * Mathf.PI * 2f;
            Vector3 nextPoint = GetPointOnCircle(angle);
            Gizmos.DrawLine(firstPoint, nextPoint);
            firstPoint = nextPoint;
        }
    }

    private Vector3 GetPointOnCircle(float angle)
    {
        // Angle 0 lies on the local +X axis; the result follows the transform's position, rotation
        // and scale.
        Vector3 localPoint = new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
        return transform.TransformPoint(localPoint);
    }
}
