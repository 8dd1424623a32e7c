// Stand-in for the maker's GUI support library (not rebuilt here): the console, JSON arrays (on
// System.Text.Json), the value range helper, icons, and a resources manager whose textures are
// blank placeholders, as the art is missing.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class syvelinMathUtility
{
    /// <summary>Where value lies between min and max, as 0..1.</summary>
    public static float NormalizedValueInRange(float value, float min, float max)
    {
        return (value - min) / (max - min);
    }
}

public class IconModel
{
    public Texture2D texture;
    public Vector2 size;
    public Vector2 offset;
    public Color32 color;

    /// <summary>The stand-in draws nothing, so it keeps the normal look only.</summary>
    public void Init(Texture2D texture, Vector2 size, Vector2 offset, Color32 color, Texture2D editTexture, Vector2 editSize, Vector2 editOffset, Color editColor, EEditMode editMode)
    {
        this.texture = texture;
        this.size = size;
        this.offset = offset;
        this.color = color;
    }
}

namespace syvelin
{
    public static class Console
    {
        public static void WriteLine(string text)
        {
            global::System.Console.WriteLine(text);
        }
    }

    public static class syvelinJson
    {
        /// <summary>The items of a JSON array, strings as strings; null for anything else.</summary>
        public static List<object> ParseAsArray(string json)
        {
            try
            {
                JsonElement root = JsonDocument.Parse(json).RootElement;
                if (root.ValueKind != JsonValueKind.Array)
                    return null;
                return root.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? (object)e.GetString() : e.GetRawText()).ToList();
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}

namespace syvelin.Unity
{
    public class ResourcesManager
    {
        public Texture2D GetTexture2D(string id)
        {
            return new Texture2D(1, 1) { name = id };
        }
    }
}
