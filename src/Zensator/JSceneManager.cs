/*
 * Switches between scenes inside one Unity scene: each is a child GameObject carrying a JScene,
 * shown or hidden by activation. The static JScene.Current holds the active one; it is set both by
 * a scene's OnEnable and by the manager's ActiveScene setter. In Awake the manager registers every
 * child JScene by GameObject name and deactivates all but the start scene. Start then switches to
 * the start scene. A JScene can also group its children under named holder objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Zensator
{
    public class JScene : MonoBehaviour
    {
        public static JScene Current;

        public string Name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public virtual void OnEnable()
        {
            // Activating any scene's GameObject makes it current, so a subclass that overrides
            // this must call the base method to keep ActiveScene in step.
            Current = this;
        }

        public virtual void OnDisable()
        {
        }

        //--------------------------------------------------
        public void AddGroupGameObject(string groupName)
        {
            var go = new GameObject(groupName);
            go.transform.parent = transform;
            // A repeated name replaces the dictionary entry, and the earlier GameObject stays a
            // child of the scene.
            _groupGameObjects[groupName] = go;
        }

        public GameObject GetGroupGameObject(string groupName)
        {
            return _groupGameObjects.ContainsKey(groupName) ? _groupGameObjects[groupName] : null;
        }

        public void AttachToGroup(string groupName, GameObject go)
        {
            var groupGo = GetGroupGameObject(groupName);
            // The group must have been added first, because GetGroupGameObject returns null for an
            // unknown name.
            go.transform.parent = groupGo.transform;
        }

        public void ClearGroups()
        {
            foreach (var groupGo in _groupGameObjects.Values)
            {
                // Unity's Destroy takes effect at the end of the frame, so the objects still exist
                // for the rest of this frame while the dictionary is already empty.
                Destroy(groupGo);
            }

            _groupGameObjects.Clear();
        }

        protected Dictionary<string, GameObject> _groupGameObjects = new();
    }

    public class JSceneManager : MonoBehaviour
    {
        public static JSceneManager Instance;
        public IDictionary<string, JScene> Scenes => _scenes;
        public JScene ActiveScene
        {
            get => JScene.Current;
            set => JScene.Current = value;
        }

        public JScene StartScene => _startScene;

        public void Awake()
        {
            Instance = this;

            collect_scenes();
        }

        public virtual void Start()
        {
            if (StartScene != null)
            {
                ChangeScene(StartScene).WrapErrors();
            }
        }

        public void AddScene(JScene scene)
        {
            _scenes[scene.Name] = scene;
        }

        public void RemoveScene(JScene scene)
        {
            if (null == scene)
            {
                return;
            }

            _scenes.TryRemove(scene.Name);

            Destroy(scene.gameObject);
        }

        public JScene FindScene(string key)
        {
            _scenes.TryGetValue(key, out var scene);
            return scene;
        }

        public JScene GetFirstScene()
        {
            return _scenes.Values.FirstOrDefault();
        }

        protected void collect_scenes()
        {
            // Passing true includes inactive children. Scenes are keyed by GameObject name, so a
            // later child with the same name replaces an earlier one.
            foreach (var e in GetComponentsInChildren<JScene>(true))
            {
                AddScene(e);
            }

            foreach (var val in _scenes.Values)
            {
                if (_startScene != val)
                {
                    val.gameObject.SetActive(false);
                }
            }
        }

        public async Task<bool> ChangeScene(string scene_name, Action fun_changed = null,
            Action<float> fun_progress = null, bool use_fade = false)
        {
            return await ChangeScene(FindScene(scene_name), fun_changed, fun_progress, use_fade);
        }

        public async Task<bool> ChangeScene<T>(Action fun_changed = null, Action<float> fun_progress = null,
            bool use_fade = false) where T : JScene
        {
            // The lookup uses the type name, so it finds a scene only when its GameObject is named
            // after its class.
            return await ChangeScene(typeof(T).Name, fun_changed, fun_progress, use_fade);
        }

        /// <summary>
        /// There is no await in this body, so the returned task has already finished when the call
        /// returns.
        /// </summary>
        public async Task<bool> ChangeScene(JScene scene, Action fun_changed = null, Action<float> fun_progress = null,
            bool use_fade = false)
        {
            if (null == scene)
            {
                JLogger.WriteError("NULL scene");
                return false;
            }

            // Choosing the scene that is already active only makes sure it is shown. It returns
            // false and does not call fun_changed.
            if (ActiveScene == scene)
            {
                ActiveScene.gameObject.SetActive(true);
                return false;
            }

            if (ActiveScene != null)
            {
                ActiveScene.gameObject.SetActive(false);
            }

            // The new scene is recorded before activation, and its OnEnable then sets the same
            // value again.
            ActiveScene = scene;

            if (scene != null)
            {
                scene.gameObject.SetActive(true);
            }

            fun_changed?.Invoke();

            return true;
        }
        
        public IDictionary<string, JScene> _scenes = new Dictionary<string, JScene>();

        /// <summary>
        /// _startScene is not assigned in this class. Unless a subclass sets it before Awake,
        /// collect_scenes deactivates every scene and Start switches to none.
        /// </summary>
        protected JScene _startScene;
    }
}
