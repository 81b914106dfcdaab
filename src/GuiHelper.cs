/*
 * Immediate-mode GUI helpers that draw a line between two screen points as a rotated rectangle.
 * The color overloads keep one cached 1×1 texture of the last color used and rebuild it only when
 * the color changes, then pass it to DrawLineStretched, which stretches one texture along the
 * line. The texture overloads instead tile the texture at its own size inside a clipped group laid
 * along the line. Both paths rotate the GUI matrix around the start point before drawing and
 * rotate it back afterwards, and they use GUI.DrawTexture, which draws only during OnGUI.
 */
using UnityEngine;

public static class GuiHelper
{
    #region Colored Line Drawing
    private static Texture2D _coloredLineTexture;
    private static Color _coloredLineColor;

    public static void DrawLine(Vector2 lineStart, Vector2 lineEnd, Color color)
    {
        DrawLine(lineStart, lineEnd, color, 1);
    }

    public static void DrawLine(Vector2 lineStart, Vector2 lineEnd, Color color, int thickness)
    {
        if (_coloredLineTexture == null || _coloredLineColor != color)
        {
            _coloredLineColor = color;

            // Destroys the old texture so that only one cached texture exists at a time.
            if (_coloredLineTexture != null)
                UnityEngine.Object.Destroy(_coloredLineTexture);

            _coloredLineTexture = new Texture2D(1,1);
            _coloredLineTexture.SetPixel( 0, 0, _coloredLineColor );
            _coloredLineTexture.wrapMode = TextureWrapMode.Repeat;
            _coloredLineTexture.Apply();
        }

        DrawLineStretched(lineStart, lineEnd, _coloredLineTexture, thickness);
    }
    #endregion

    #region Stretched Texture
    public static void DrawLineStretched(Vector2 lineStart, Vector2 lineEnd, Texture2D texture, int thickness)
    {
        Vector2 nudge    = lineEnd - lineStart;
        // Gives the angle in degrees from the atan of the slope. Atan only covers -90..90, so a
        // line pointing left (negative x) gets 180 added. A zero-length line gives 0/0, which is
        // NaN and is reset to 0.
        float   rotation = (180.0f / Mathf.PI) * (Mathf.Atan(nudge.y/nudge.x));
        if (float.IsNaN(rotation))
            rotation = 0;
        if (nudge.x < 0)
            rotation += 180;

        if (thickness < 1)
            thickness = 1;

        // thickness / 2 is integer division, so a thickness of 3 gives an offset of 1, and the
        // rect sits roughly centered on the line.
        int yOffset = (int)Mathf.Ceil(thickness / 2);
        GUIUtility.RotateAroundPivot(rotation, lineStart);
        GUI.DrawTexture(new Rect(lineStart.x, lineStart.y - yOffset, nudge.magnitude, thickness), 
                        texture);
        // Undoes the rotation so later GUI calls are drawn unrotated.
        GUIUtility.RotateAroundPivot(-rotation, lineStart);
    }
    #endregion

    #region Tiled Texture
    public static void DrawLine(Vector2 lineStart, Vector2 lineEnd, Texture2D texture, int thickness)
    {
        Vector2 nudge    = lineEnd - lineStart;
        float   rotation = (180.0f / Mathf.PI) * (Mathf.Atan(nudge.y/nudge.x));
        if (float.IsNaN(rotation))
            rotation = 0;
        if (nudge.x < 0)
            rotation += 180;

        if (thickness < 1)
            thickness = 1;

        int        yOffset    = (int)Mathf.Ceil(thickness / 2);
        Rect       lineRect   =  new Rect(lineStart.x, lineStart.y - yOffset, 
                                          Vector2.Distance(lineStart, lineEnd), thickness);
              
        GUIUtility.RotateAroundPivot(rotation, lineStart);

        // The group clips tiles that run past the line's length or thickness, and it makes the
        // tile coordinates local to the rect.
        GUI.BeginGroup(lineRect);
        int textureWidth  = Mathf.RoundToInt(lineRect.width);
        int textureHeight = Mathf.RoundToInt(lineRect.height);
        // Steps by the texture's own size, so a 100-long line with a 32-wide texture draws tiles
        // at x = 0, 32, 64 and 96, and the last one is clipped.
        for(int y = 0; y < textureHeight; y += texture.height)
        {
            for(int x = 0; x < textureWidth; x += texture.width)
            {
                GUI.DrawTexture(new Rect(x, y, texture.width, texture.height), texture);
            }
        }
        GUI.EndGroup();
        GUIUtility.RotateAroundPivot(-rotation, lineStart);
    }

    public static void DrawLine(Vector2 lineStart, Vector2 lineEnd, Texture2D texture)
    {
        DrawLine(lineStart, lineEnd, texture, 1);
    }
    #endregion
}
