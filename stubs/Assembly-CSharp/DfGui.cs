// Stand-in for the dfGUI controls the game's UI is made of. Positions are screen pixels from
// the parent's top-left corner, y down, kept in the control's transform in world units (the
// manager's PixelsToUnits a pixel), so the corners, the absolute position and the camera agree.
using System.Collections.Generic;
using UnityEngine;

public enum dfPivotPoint
{
    TopLeft,
}

public class dfFontBase
{
    // Pixel height of a line at text scale 1; a glyph is half as wide.
    public float LineHeight = 16f;
}

public class dfControl : MonoBehaviour
{
    public Vector2 Size { get; set; }
    public float Width => Size.x;
    public bool IsVisible { get; set; } = true;
    public bool IsEnabled { get; set; } = true;
    public dfPivotPoint Pivot { get; set; }
    public Color Color { get; set; }

    public dfControl Parent => transform.parent != null ? transform.parent.GetComponent<dfControl>() : null;

    public dfGUIManager GUIManager
    {
        get
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                dfGUIManager manager = t.GetComponent<dfGUIManager>();
                if (manager != null)
                {
                    return manager;
                }
            }
            return null;
        }
    }

    public float PixelsToUnits() => GUIManager.PixelsToUnits();

    public Vector3 RelativePosition
    {
        get
        {
            float units = PixelsToUnits();
            Vector3 local = transform.localPosition;
            return new Vector3(local.x / units, -local.y / units, local.z);
        }
        set
        {
            float units = PixelsToUnits();
            transform.localPosition = new Vector3(value.x * units, -value.y * units, value.z);
        }
    }

    // Screen pixels from the screen's top-left corner.
    public Vector3 GetAbsolutePosition() =>
        Parent != null ? Parent.GetAbsolutePosition() + RelativePosition : RelativePosition;

    // World corners: [0] top-left, [1] top-right, [2] bottom-left, [3] bottom-right.
    public Vector3[] GetCorners()
    {
        float units = PixelsToUnits();
        Vector3 topLeft = transform.position;
        var across = new Vector3(Size.x * units, 0f, 0f);
        var down = new Vector3(0f, Size.y * units, 0f);
        return new[] { topLeft, topLeft + across, topLeft - down, topLeft + across - down };
    }

    // Draw order is not modelled: nothing is drawn.
    public void BringToFront()
    {
    }

    public virtual void PerformLayout()
    {
    }
}

public class dfPanel : dfControl
{
}

public class dfSprite : dfControl
{
}

public class dfButton : dfControl
{
}

public class dfLabel : dfControl
{
    public dfFontBase Font { get; set; }
    public float TextScale { get; set; } = 1f;
    public bool AutoSize { get; set; }
    public bool IsLocalized { get; set; }
    public string Text { get; set; } = "";

    // An auto-sized label takes the size of its text.
    public override void PerformLayout()
    {
        if (AutoSize && Font != null)
        {
            float line = Font.LineHeight * TextScale;
            Size = new Vector2(Text.Length * line / 2f, line);
        }
    }
}

// The root of a UI: its transform sits at the screen's top-left corner.
public class dfGUIManager : MonoBehaviour
{
    public readonly List<dfControl> Controls = new List<dfControl>();

    public dfFontBase DefaultFont { get; set; }
    public float UIScale { get; set; } = 1f;
    public Camera RenderCamera { get; set; }

    public float PixelsToUnits() => 2f * RenderCamera.orthographicSize / Screen.height;

    public Vector2 GetScreenSize() => new Vector2(Screen.width, Screen.height);

    public T AddControl<T>() where T : dfControl, new()
    {
        T control = new GameObject(typeof(T).Name).AddComponent<T>();
        control.transform.parent = transform;
        Controls.Add(control);
        return control;
    }
}

public class GameUIRoot
{
    public static GameUIRoot Instance { get; set; }

    public dfGUIManager Manager { get; set; }
}

public static class GameUIUtility
{
    // Screen pixels of one tk2d game pixel over those of one dfGUI pixel.
    public static float GetCurrentTK2D_DFScale(dfGUIManager manager) =>
        Pixelator.Instance.CurrentTileScale / manager.UIScale;
}
