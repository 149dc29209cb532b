using UnityEngine;

public class DebugPlayerCursor : MonoBehaviour
{
    private GUIStyle _style;
    private Texture2D _circleTex;
    
    void Start()
    {
        _style = new GUIStyle();
        _style.fontSize = 20;
        _style.fontStyle = FontStyle.Bold;
        
        _style.normal.textColor = Color.yellow;
        
        // Create a crisp 24x24 outline circle dynamically
        int size = 24;
        _circleTex = new Texture2D(size, size, TextureFormat.ARGB32, false);
        float center = size / 2f;
        float radius = size / 2f - 1f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                if (dist >= radius - 1.5f && dist <= radius) // Ring thickness of ~1.5px
                {
                    _circleTex.SetPixel(x, y, Color.yellow);
                }
                else
                {
                    _circleTex.SetPixel(x, y, Color.clear);
                }
            }
        }
        _circleTex.Apply();
    }
    
    void OnGUI()
    {
        Camera mainCam = Camera.main;
        if (mainCam == null) return;
        
        Vector3 mousePos = Input.mousePosition;
        
        // Convert ScreenToWorldPoint to get world coordinates at the mouse
        Vector3 worldPos = mainCam.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, mainCam.nearClipPlane));
        
        // Draw visual cursor (a crisp ring) exactly at mouse position
        float size = 24f;
        float labelX = mousePos.x;
        float labelY = Screen.height - mousePos.y;
        
        GUI.DrawTexture(new Rect(labelX - size/2, labelY - size/2, size, size), _circleTex);
        
        // Draw coordinates next to the cursor
        string labelText = $"X:{worldPos.x:F1} Y:{worldPos.y:F1}";
        GUI.Label(new Rect(labelX + 15, labelY - 10, 300, 30), labelText, _style);
    }
}
