using UnityEngine;
using UnityEngine.UI;
using Zensator.Mobile;

namespace Zensator
{
    /// <summary>
    /// Holds the screen fade image and the canvas drawn over everything (the countdown goes there).
    /// </summary>
    public class JWindowManager : JSingleton<JWindowManager>
    {
        public Image _fade_image;
        public GameObject PostCanvas;
    }

    /// <summary>
    /// Screen windows; GuiPath is the folder of their prefabs.
    /// </summary>
    public class JWindow_base
    {
        public static string GuiPath;
    }

    /// <summary>
    /// Base of a row of a list.
    /// </summary>
    public class JListItem_base : MonoBehaviour
    {
    }
}

namespace Zensator.Mobile
{
    /// <summary>
    /// One instance of T in the scene, set when it wakes.
    /// </summary>
    public class JSingleton<T> : MonoBehaviour where T : JSingleton<T>
    {
        public static T Instance;

        public virtual void Awake()
        {
            Instance = (T)this;
        }
    }
}
