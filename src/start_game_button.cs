/*
 * Makes a UI element pulse while hovered; on click it hides uiToHide and starts a round on
 * GOToActivate through GameController.StartGame(GameObject), which uses the given root instead of
 * creating one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class start_game_button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField]
    private GameObject uiToHide;
    [SerializeField]
    private GameObject GOToActivate;

    private Vector3 startingScale;
    private bool isHovered;

    private void Awake()
    {
        startingScale = transform.localScale;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
        transform.localScale = startingScale;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
            // called one time per pointer click

            GameController gameController = FindFirstObjectByType<GameController>();
            uiToHide.SetActive(false);

            gameController.StartGame(GOToActivate);
    }

    private void Update()
    {
        if (!isHovered)
        {
            return;
        }

        // The scale oscillates between 1.10 and 1.20 times the original size; leaving the element
        // restores the original exactly.
        transform.localScale = startingScale * (1.15f + Mathf.Sin(Time.time * 3f) * 0.05f);
    }
}
