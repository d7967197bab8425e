/*
 * Base for pooled visual effects. Awake caches the child particle systems, animators, mesh and
 * trail renderers and lights, plus the authored speeds of the particle systems and animators. Each
 * activation, including reuse from DhEffectManager's pool, runs Init and then Play. Update counts
 * scaled time and calls Destroy once Duration passes. Destroy stops everything and hands the
 * object back to the manager, either at once or after the remaining particles die out. All speeds
 * are set as the authored speed times a time scale, so the cached originals must not be
 * overwritten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

namespace Zensator.DinoHatchery
{
    public class DhEffectBase : MonoBehaviour
    {

        protected static Dictionary<string, float> _overlap_shake = new Dictionary<string, float>();
        protected static readonly float _check_time = 0.2f; // 히트 쉐이크가 겹칠 때 효과를 소거하기 위해
        /// <summary>
        /// Elapsed scaled time since the last Init; Update compares it against Duration.
        /// </summary>
        protected float _delay;     // 이펙트의 시간을 계산하기 위해

        /// <summary>
        /// Measured in DhEffectManager-scaled seconds. A value of zero or less makes the effect
        /// loop.
        /// </summary>
        public float Duration;                      // 이펙트의 총 재생시간

        /// <summary>
        /// Looping effects never time out in Update and end only through an explicit Destroy.
        /// </summary>
        public bool IsLoop
        {
            get { return Duration <= 0f; }
        }
        /// <summary>
        /// Local scale as authored, captured once in Awake.
        /// </summary>
        protected Vector3 _originScale;

        /// <summary>
        /// When this is set, Stop cancels it.
        /// </summary>
        protected JScheduledEvent _updateLifeTimeSE;

        /// <summary>
        /// While true, Update's lifetime countdown is frozen. Pause and Stop set it; Play and
        /// Continue clear it.
        /// </summary>
        protected bool _pause;

        /// <summary>
        /// The three particle arrays are parallel: index i of each belongs to _particle_systems[i].
        /// </summary>
        protected ParticleSystem[] _particle_systems;
        protected ParticleSystemCullingMode[] _cull_modes;
        protected float[] _origin_ps_simulate_speed;

        protected MeshRenderer[] _mesh_renderers;
        protected TrailRenderer[] _trail_renderers;
        protected Light[] _lights;

        /// <summary>
        /// Stays null when there are no animators, and then every animator loop is skipped.
        /// _origin_anim_speeds is parallel to it by index.
        /// </summary>
        protected Animator[] _animators;
        protected float[] _origin_anim_speeds;
        /// <summary>
        /// Guards Destroy so that it runs only once per activation; OnEnable clears it.
        /// </summary>
        protected bool _destroy;
        protected Coroutine _destroy_coroutine;

        #region MonoBehaviour
        public virtual void Awake()
        {
            // Particle systems are gathered only if nothing has set the array yet.
            if (_particle_systems == null)
            {
                _particle_systems = GetComponentsInChildren<ParticleSystem>();

                if (_particle_systems != null)
                {
                    _cull_modes = new ParticleSystemCullingMode[_particle_systems.Length];

                    // 화면 밖에 나갔을 때 계속 돌아가는 버그 해결
                    for (int i = 0; i < _particle_systems.Length; i++)
                    {
                        // Stop later forces AlwaysSimulate, so the authored culling modes are
                        // recorded here and reapplied below.
                        _cull_modes[i] = _particle_systems[i].main.cullingMode;
                    }

                    int count = _particle_systems.Length;

                    // The speed array is allocated only when there is at least one system; with
                    // zero systems the loop below does not run.
                    if (count > 0)
                    {
                        _origin_ps_simulate_speed = new float[count];
                    }

                    for (int i = 0; i < count; ++i)
                    {
                        ParticleSystem particle_system = _particle_systems[i];

                        if (particle_system == null)
                        {
                            continue;
                        }

                        ParticleSystem.MainModule main = particle_system.main;
                        _origin_ps_simulate_speed[i] = main.simulationSpeed;

                        main.cullingMode = _cull_modes[i];
                        // Rewinding to time 0 makes Play restart the system from its beginning.
                        particle_system.time = 0;
                        particle_system.Play();
                    }
                }
            }
            _animators = GetComponentsInChildren<Animator>();
            // An empty result is turned into null so that later null checks skip the animator
            // loops.
            if (_animators.Count() == 0)
            {
                _animators = null;
            }

            if (_animators != null)
            {
                // Authored speeds are kept so that scaling always starts from them rather than
                // compounding. For example, with an authored speed of 1.5, TimeScale 2 gives 3,
                // and a later scale of 0.5 gives 0.75, not 1.5.
                _origin_anim_speeds = _animators.Select(a => a.speed).ToArray();
            }

            _trail_renderers = GetComponentsInChildren<TrailRenderer>();
            _mesh_renderers = GetComponentsInChildren<MeshRenderer>();
            _lights = GetComponentsInChildren<Light>();

            _originScale = transform.localScale;
        }

        // 풀에서 초기화.
        public virtual void Init()
        {
            // Called from OnEnable before Play, so a reused pooled instance starts its Duration
            // from zero.
            _delay = 0f;
        }
        public virtual void OnEnable()
        {
            Init();

            // Re-arms Destroy for this new activation.
            _destroy = false;

            Play();
        }

        public virtual void OnDisable()
        {
            // Deactivation by DhEffectManager.Remove ends any pending destroy coroutine, and its
            // handle is dropped.
            StopAllCoroutines();

            if (_destroy_coroutine != null)
                _destroy_coroutine = null;
        }

        public virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Finish stops the effect. With immediate set, the object goes back to the pool this
        /// frame; otherwise coroutine_destroy waits for the live particles to die out first. Repeat
        /// calls are ignored until the next OnEnable.
        /// </summary>
        public virtual void Destroy(bool immediate = false)
        {
            if (_destroy)
                return;

            _destroy = true;

            Finish();

            if (immediate)
            {
                DhEffectManager.Instance.Remove(this);
            }
            else
            {
                if (_destroy_coroutine != null)
                    StopCoroutine(_destroy_coroutine);

                _destroy_coroutine = StartCoroutine(coroutine_destroy());
            }
        }

        protected virtual IEnumerator coroutine_destroy()
        {
            // Polls once per second using WaitForSeconds, not DhEffectManager.TimeScale. Stopped
            // systems emit nothing new, so particleCount falls as existing particles expire. With
            // no systems, or an empty array, removal happens at once.
            if (_particle_systems != null)
            {
                while (true)
                {
                    var still_has_particle = false;

                    foreach (var ps in _particle_systems)
                    {
                        if (ps == null)
                            continue;

                        if (ps.particleCount > 0)
                        {
                            still_has_particle = true;
                            break;
                        }
                    }

                    if (still_has_particle == false)
                        break;

                    yield return new WaitForSeconds(1f);
                }
            }

            _destroy_coroutine = null;

            // Remove deactivates the object, which triggers OnDisable.
            DhEffectManager.Instance.Remove(this);
        }

        public virtual void Update()
        {
            // DeltaTime is already scaled. For example, with Duration 1 and TimeScale 2, the
            // effect ends after about 0.5 real seconds, on the first frame _delay exceeds
            // Duration.
            if (IsLoop || _pause)
                return;

            _delay += DhEffectManager.DeltaTime;
            if (Duration < _delay)
            {
                Destroy();
            }
        }

        #endregion

        /// <summary>
        /// 이펙트 재생 속도 변경.
        /// </summary>
        public virtual void OnChangeTimeScale(float time_scale)
        {
            // Scales from the cached originals using the given value, not
            // DhEffectManager.TimeScale.
            if (_particle_systems == null)
                return;

            for (int i = 0; i < _particle_systems.Length; ++i)
            {
                if (null == _particle_systems[i])
                    continue;

                var main = _particle_systems[i].main;
                main.simulationSpeed = _origin_ps_simulate_speed[i] * time_scale;
            }

            if (_animators != null)
            {
                for (int i = 0, imax = _animators.Length; i < imax; ++i)
                {
                    _animators[i].speed = _origin_anim_speeds[i] * time_scale;
                }
            }
        }

        #region 이펙트

        public virtual void Play()
        {
            _pause = false;

            if (_particle_systems != null)
            {
                // Applies the current global TimeScale, then turns back on the renderers, lights
                // and trails that Stop switched off.
                for (int i = 0, imax = _particle_systems.Length; i < imax; ++i)
                {
                    var main = _particle_systems[i].main;
                    main.simulationSpeed = _origin_ps_simulate_speed[i] * DhEffectManager.TimeScale;

                    _particle_systems[i].Play();
                }
            }

            if (_animators != null)
            {
                for (int i = 0, imax = _animators.Length; i < imax; ++i)
                {
                    _animators[i].speed = _origin_anim_speeds[i] * DhEffectManager.TimeScale;
                }
            }

            if (_mesh_renderers != null)
            {
                for (int i = 0, imax = _mesh_renderers.Length; i < imax; ++i)
                {
                    _mesh_renderers[i].enabled = true;
                }
            }

            if (_lights != null)
            {
                for (int i = 0, imax = _lights.Length; i < imax; ++i)
                {
                    _lights[i].enabled = true;
                }
            }

            if (_trail_renderers != null)
            {
                for (int i = 0, imax = _trail_renderers.Length; i < imax; ++i)
                {
                    _trail_renderers[i].emitting = true;
                }
            }
        }

        /// <summary>
        /// 일시정지
        /// </summary>
        public virtual void Pause()
        {
            // Particles are paused together with their children and animators are frozen, but
            // renderers stay visible. _pause also stops the lifetime countdown.
            _pause = true;

            if (_particle_systems != null)
            {
                for (int i = 0, imax = _particle_systems.Length; i < imax; ++i)
                {
                    if (_particle_systems[i] == null)
                        continue;

                    _particle_systems[i].Pause(true);
                }
            }

            if (_animators != null)
            {
                for (int i = 0, imax = _animators.Length; i < imax; ++i)
                {
                    _animators[i].speed = 0f;
                }
            }
        }

        /// <summary>
        /// 일시정지에서 계속 실행
        /// </summary>
        public virtual void Continue()
        {
            // Animators go back to their original speeds times TimeScale, as in Play.
            _pause = false;

            // Play(true) resumes each paused system with its children.
            if (_particle_systems != null)
            {
                for (int i = 0, imax = _particle_systems.Length; i < imax; ++i)
                {
                    if (_particle_systems[i] == null)
                        continue;

                    _particle_systems[i].Play(true);
                }
            }

            if (_animators != null)
            {
                for (int i = 0, imax = _animators.Length; i < imax; ++i)
                {
                    _animators[i].speed = _origin_anim_speeds[i] * DhEffectManager.TimeScale;
                }
            }
        }

        public virtual void Stop()
        {
            // Setting _pause also freezes Update, so a stopped effect never triggers Destroy again
            // from there.
            _pause = true;

            if (_updateLifeTimeSE != null)
            {
                _updateLifeTimeSE.Stop();
            }

            if (_particle_systems != null)
            {
                for (int i = 0; i < _particle_systems.Length; ++i)
                {
                    var particle_system = _particle_systems[i];

                    if (particle_system == null)
                        continue;

                    var main = particle_system.main;
                    // AlwaysSimulate keeps a stopped system updating while off-screen, so its
                    // particleCount can still reach zero for coroutine_destroy.
                    main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;

                    // The default Stop ends emission but lets existing particles live out their
                    // lifetime.
                    particle_system.Stop();
                }
            }

            if (_animators != null)
            {
                for (int i = 0, imax = _animators.Length; i < imax; ++i)
                {
                    _animators[i].speed = 0f;
                }
            }

            if (_mesh_renderers != null)
            {
                for (int i = 0, imax = _mesh_renderers.Length; i < imax; ++i)
                {
                    _mesh_renderers[i].enabled = false;
                }
            }

            if (_lights != null)
            {
                for (int i = 0, imax = _lights.Length; i < imax; ++i)
                {
                    _lights[i].enabled = false;
                }
            }

            if (_trail_renderers != null)
            {
                for (int i = 0, imax = _trail_renderers.Length; i < imax; ++i)
                {
                    _trail_renderers[i].emitting = false;
                }
            }
        }

        /// <summary>
        /// Hook called by Destroy; by default it just stops everything.
        /// </summary>
        public virtual void Finish()
        {
            Stop();
        }
        #endregion
    }
}
