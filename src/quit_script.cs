/*
 * Shows an immediate-mode confirmation dialog once ShowQuitConfirmation is called; Yes quits the
 * application, and No or CancelQuit hides the dialog.
 */
using UnityEngine;

public class quit_script : MonoBehaviour
{
    private bool showConfirmation;
    private GUIStyle dialogStyle;
    private Texture2D dialogBackground;

    void Awake()
    {
        // A 1x1 dark grey texture serves as the window background; OnDestroy releases it, since
        // textures created in code are not freed along with the component.
        dialogBackground = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        dialogBackground.SetPixel(0, 0, new Color(0.18f, 0.18f, 0.18f, 1f));
        dialogBackground.Apply();
    }

    void OnDestroy()
    {
        Destroy(dialogBackground);
    }

    public void ShowQuitConfirmation()
    {
        showConfirmation = true;
    }

    public void CancelQuit()
    {
        showConfirmation = false;
    }

    void OnGUI()
    {
        if (!showConfirmation)
        {
            return;
        }

        // A 360 by 150 window centered on the screen.
        Rect dialogRect = new Rect((Screen.width - 360) * 0.5f, (Screen.height - 150) * 0.5f, 360f, 150f);
        // Created lazily inside OnGUI because GUI.skin can only be read during GUI calls; the
        // background is reassigned every frame.
        if (dialogStyle == null)
        {
            dialogStyle = new GUIStyle(GUI.skin.window);
        }

        dialogStyle.normal.background = dialogBackground;
        dialogStyle.onNormal.background = dialogBackground;
        GUI.ModalWindow(0, dialogRect, DrawConfirmation, "Quit Game", dialogStyle);
    }

    void DrawConfirmation(int windowId)
    {
        GUILayout.Label("Are you sure you want to quit?");
        GUILayout.FlexibleSpace();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Yes"))
        {
            Application.Quit();
        }

        if (GUILayout.Button("No"))
        {
            showConfirmation = false;
        }
        GUILayout.EndHorizontal();
    }
}
