/*
 * Marks the object's world position on screen each GUI pass with a yellow crosshair and a
 * coordinate label, projected through the main camera. If a BasketballController on the object has
 * a Holder, the label adds the vertical offset from it.
 */
using UnityEngine;

public class DebugBallCursor : MonoBehaviour
{
    private GUIStyle _style;
    
    void Start()
    {
        _style = new GUIStyle();
        _style.fontSize = 18;
        _style.fontStyle = FontStyle.Bold;
        
        _style.normal.textColor = Color.yellow;
    }
    
    void OnGUI()
    {
        Camera mainCam = Camera.main;
        if (mainCam == null) return;
        
        Vector3 screenPos = mainCam.WorldToScreenPoint(transform.position);
        float labelX = screenPos.x;
        // GUI y runs down from the top while screen y runs up, so it is flipped: screen y 100 on a
        // 1080-high screen gives 980.
        float labelY = Screen.height - screenPos.y;
        
        // Draw visual cursor (a crosshair) to mark the exact world position
        float cursorSize = 12f;
        Texture2D whiteTex = Texture2D.whiteTexture;
        
        Color guiColor = GUI.color;
        GUI.color = Color.yellow;
        // Two 24x2 rects centred on the point form the cross; the previous GUI.color is restored
        // after tinting.
        GUI.DrawTexture(new Rect(labelX - cursorSize, labelY - 1, cursorSize * 2, 2), whiteTex);
        GUI.DrawTexture(new Rect(labelX - 1, labelY - cursorSize, 2, cursorSize * 2), whiteTex);
        GUI.color = guiColor;
        
        // Text coords
        BasketballController ball = GetComponent<BasketballController>();
        string offsetInfo = "";
        if (ball != null && ball.Holder != null)
        {
            Vector3 off = transform.position - ball.Holder.transform.position;
            offsetInfo = $"\nOffset Y: {off.y:F2}";
        }
        
        string labelText = $"Ball X:{transform.position.x:F1} Y:{transform.position.y:F1}{offsetInfo}";
        GUI.Label(new Rect(labelX + 15, labelY - 10, 300, 60), labelText, _style);
    }
}
