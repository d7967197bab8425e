/*
 * Scene-wide effect manager and pool. It holds the prefab references and publishes DeltaTime and
 * TimeScale, which every effect reads. Add reuses a pooled instance or instantiates the prefab,
 * and records it as active. Remove deactivates an effect and returns it to the pool. Pools and
 * active lists are keyed by name: Add renames each new instance to its prefab's name so that
 * Remove can find the pool again through effect.name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zensator.DinoHatchery
{
    public class DhEffectManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; the last manager to wake replaces any earlier one.
        /// </summary>
        public static DhEffectManager Instance;
        [Serializable]
        public class NPrefabs
        {
            public GameObject Click;
            public GameObject ResultWin;
            public GameObject Wrong;
            public GameObject IceExplosion;
        }

        [Serializable]
        public class NSoundPrefabs
        {
            public GameObject CountDown;
            public GameObject Start;
        }

        public NPrefabs Prefabs = new NPrefabs();
        public NSoundPrefabs SoundPrefabs = new NSoundPrefabs();

        /// <summary>
        /// Recomputed every frame as Unity's deltaTime times TimeScale.
        /// </summary>
        public static float DeltaTime = 0;

        public static float TimeScale = 1f;

        protected Dictionary<string, List<DhEffectBase>> _activeEffects = new Dictionary<string, List<DhEffectBase>>();

        /// <summary>
        /// Keyed by prefab name, so two prefabs with the same name share one pool.
        /// </summary>
        protected Dictionary<string, List<DhEffectBase>> _effect_pools = new Dictionary<string, List<DhEffectBase>>();


        private void Awake()
        {
            Instance = this;
        }

        public void Update()
        {
            DeltaTime = Time.deltaTime * TimeScale;
        }

        public T Add<T>(GameObject prefab, Transform parent = null) where T : DhEffectBase
        {
            T effect = default(T);

            if (parent == null)
            {
                // Effects without a parent go under the manager's own transform.
                parent = transform;
            }

            List<DhEffectBase> effect_pool;
            if (_effect_pools.TryGetValue(prefab.name, out effect_pool))
            {
                if (0 < effect_pool.Count)
                {
                    // Assumes the pooled instance is of type T, so one prefab name should always
                    // be requested with the same T.
                    effect = (T)effect_pool[0];

                    // The parent is set with worldPositionStays false, and activation runs
                    // OnEnable, which means Init and Play.
                    effect.transform.SetParent(parent, false);
                    effect.gameObject.SetActive(true);

                    effect_pool.RemoveAt(0);
                }
                else
                {
                    // The effect component may sit on a child, and the rename applies to that
                    // component's GameObject, whose name Remove reads.
                    effect = GameObject.Instantiate(prefab, parent).GetComponentInChildren<T>();
                    effect.name = prefab.name;
                }
            }
            else
            {
                effect_pool = new List<DhEffectBase>();
                effect = GameObject.Instantiate(prefab, parent).GetComponentInChildren<T>();
                effect.name = prefab.name;
                // The pool starts empty; an instance joins it only through Remove.
                _effect_pools.Add(prefab.name, effect_pool);
            }

            List<DhEffectBase> active;
            if (!_activeEffects.TryGetValue(prefab.name, out active))
            {
                _activeEffects.Add(prefab.name, active = new List<DhEffectBase>());
            }
            // Active lists are never pruned on Remove. Only DestroyAll clears them; a reused
            // effect is listed once.
            if (!active.Contains(effect))
                active.Add(effect);

            return effect;

        }

        /// <summary>
        /// Returns false, and leaves the object untouched, when no pool matches effect.name.
        /// </summary>
        public bool Remove<T>(T effect) where T : DhEffectBase
        {
            List<DhEffectBase> effect_pool;
            if (_effect_pools.TryGetValue(effect.name, out effect_pool))
            {
                effect.gameObject.SetActive(false);
                effect_pool.Add(effect);

                if (transform != effect.transform.parent) effect.transform.SetParent(transform);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 활성화 되어있는 모든 이펙트 파괴.
        /// </summary>
        /// <param name="immediate">즉시 파괴 유무</param>
        public void DestroyAll(bool immediate = false)
        {
            // Each listed effect gets Destroy; any already destroying ignore it through their
            // _destroy guard.
            foreach (var ae in _activeEffects)
            {
                foreach (var effect in ae.Value)
                {
                    if (null == effect)
                        continue;

                    effect.Destroy(immediate);
                }
            }

            _activeEffects.Clear();
        }
    }
}
