// Stand-in for the XDPaint drawing-pad library (namespaces XDPaint, XDPaint.Controllers,
// XDPaint.Core, XDPaint.Tools): only what DhPaint calls. There is no renderer, so the pad keeps a
// blank texture and its undo history; clearing replaces the texture and dropping empties the history.
using System.Collections.Generic;
using UnityEngine;
using XDPaint.Tools;

namespace XDPaint
{
    public class PaintManager : MonoBehaviour
    {
        public PaintTool Tool;
        public Core.PaintObject PaintObject = new Core.PaintObject();
        public int RenderCount;

        public void Render() => RenderCount++;
    }
}

namespace XDPaint.Core
{
    public class Singleton<T> where T : new()
    {
        private static T _instance;

        public static T Instance => _instance ??= new T();
    }

    public class PaintObject
    {
        public Texture Texture = new Texture();
        public TextureKeeper TextureKeeper = new TextureKeeper();

        public void ClearTexture() => Texture = new Texture();
    }

    /// <summary>The undo history of the pad's texture.</summary>
    public class TextureKeeper
    {
        public readonly List<Texture> History = new List<Texture>();

        public void Reset() => History.Clear();
    }
}

namespace XDPaint.Controllers
{
    public class PaintController
    {
        public Brush Brush = new Brush();
        public bool UseSharedSettings = true;
        public PaintTool Tool;
    }

    public class Brush
    {
        public float Size = 1f;
    }
}

namespace XDPaint.Tools
{
    public enum PaintTool { Brush, Erase }
}
