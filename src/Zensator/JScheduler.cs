/*
 * Runs callbacks on game time. Schedule and Repeat create an event and start it, which registers
 * it with the single scheduler held in Instance. Each Update ticks a copy of the registered list,
 * so a callback may start or stop events during the pass. Instance is set in Awake, so no event
 * can start before a scheduler has woken.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zensator
{
    /// <summary>
    /// Runs actions after a delay or at an interval of game time (Time.deltaTime). An interval
    /// shorter than the frame runs once for each interval that passed.
    /// </summary>
    public class JScheduler : MonoBehaviour
    {
        public static JScheduler Instance;

        private readonly List<JScheduledEvent> _events = new List<JScheduledEvent>();

        public void Awake()
        {
            Instance = this;
        }

        public JScheduledEvent Schedule(float delay, Action action)
        {
            // Once makes the event stop itself before its first run.
            var scheduled = new JScheduledEventInst(delay, action) { Once = true };
            scheduled.Repeat();
            return scheduled;
        }

        public JScheduledEvent Repeat(float interval, Action action)
        {
            var scheduled = new JScheduledEventInst(interval, action);
            scheduled.Repeat();
            return scheduled;
        }

        internal void Add(JScheduledEvent scheduled)
        {
            if (!_events.Contains(scheduled))
            {
                _events.Add(scheduled);
            }
        }

        internal void Remove(JScheduledEvent scheduled)
        {
            _events.Remove(scheduled);
        }

        public void Update()
        {
            foreach (var scheduled in _events.ToArray())
            {
                scheduled.Tick(Time.deltaTime);
            }
        }
    }

    public abstract class JScheduledEvent
    {
        private readonly float _interval;
        private readonly Action _action;
        private float _elapsed;

        internal bool Once;

        public bool IsPlay { get; private set; }

        protected JScheduledEvent(float interval, Action action)
        {
            _interval = interval;
            _action = action;
        }

        /// <summary>
        /// Starts (or goes on) running at the interval.
        /// </summary>
        public void Repeat()
        {
            // Calling Repeat on a running event keeps its elapsed time and does not restart it.
            if (IsPlay)
            {
                return;
            }
            IsPlay = true;
            _elapsed = 0f;
            JScheduler.Instance.Add(this);
        }

        public void Stop()
        {
            IsPlay = false;
            // Stop still works when no scheduler instance exists.
            JScheduler.Instance?.Remove(this);
        }

        internal void Tick(float deltaTime)
        {
            _elapsed += deltaTime;
            // Catches up on missed intervals: with a 0.1 s interval, a 0.35 s frame runs the
            // action three times and keeps 0.05 s. IsPlay is checked each time, so a Stop made
            // inside the action ends the loop.
            while (IsPlay && _interval <= _elapsed)
            {
                _elapsed -= _interval;
                if (Once)
                {
                    // Stopping before the action lets the action call Repeat to start the event
                    // afresh.
                    Stop();
                }
                _action();
                // A zero or negative interval runs once per tick, because subtracting it would
                // never bring the elapsed time below it.
                if (_interval <= 0f)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A scheduled event made stopped; Repeat starts it.
    /// </summary>
    public class JScheduledEventInst : JScheduledEvent
    {
        public JScheduledEventInst(float interval, Action action) : base(interval, action)
        {
        }
    }
}
