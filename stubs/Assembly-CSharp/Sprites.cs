// Stand-in for the game's tk2d sprites and their outlines: a sprite is a mesh of a fixed size
// anchored at its lower-left corner, with no drawing.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
    public Vector3 scale { get; set; } = Vector3.one;

    // World size of the mesh at scale 1.
    public Vector2 MeshSize { get; set; }

    // Local-space mesh bounds.
    public Bounds GetBounds() =>
        new Bounds(new Vector3(MeshSize.x / 2f, MeshSize.y / 2f, 0f), new Vector3(MeshSize.x, MeshSize.y, 0f));

    // The mesh centre in the world, so it follows both the transform and the scale.
    public Vector3 WorldCenter
    {
        get
        {
            Vector3 c = GetBounds().center;
            return transform.position + new Vector3(c.x * scale.x, c.y * scale.y, 0f);
        }
    }
}

public static class SpriteOutlineManager
{
    private static readonly Dictionary<tk2dSprite, tk2dSprite[]> outlines = new Dictionary<tk2dSprite, tk2dSprite[]>();

    // One outline sprite of the icon's size, as a child so it moves with it.
    public static void AddOutlineToSprite(tk2dSprite sprite)
    {
        tk2dSprite outline = new GameObject(sprite.name + " outline").AddComponent<tk2dSprite>();
        outline.MeshSize = sprite.MeshSize;
        outline.transform.parent = sprite.transform;
        outline.transform.localPosition = new Vector3(0f, 0f, 0f);
        outlines[sprite] = new[] { outline };
    }

    public static void RemoveOutlineFromSprite(tk2dSprite sprite)
    {
        foreach (tk2dSprite outline in GetOutlineSprites(sprite) ?? new tk2dSprite[0])
        {
            Object.Destroy(outline.gameObject);
        }
        outlines.Remove(sprite);
    }

    public static bool HasOutline(tk2dSprite sprite) => outlines.ContainsKey(sprite);

    public static tk2dSprite[] GetOutlineSprites(tk2dSprite sprite) =>
        outlines.TryGetValue(sprite, out tk2dSprite[] found) ? found : null;
}
