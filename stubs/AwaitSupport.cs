// Await support for the engine stand-in, as projects add it to Unity: `await new WaitForSeconds(s)`
// resumes after that much game time, on the engine's frame loop.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class AwaitExtensions
    {
        public static WaitForSecondsAwaiter GetAwaiter(this WaitForSeconds wait) => new WaitForSecondsAwaiter(wait.Seconds);
    }

    public readonly struct WaitForSecondsAwaiter : INotifyCompletion
    {
        private readonly float _seconds;

        public WaitForSecondsAwaiter(float seconds) { _seconds = seconds; }

        public bool IsCompleted => false;

        public void OnCompleted(Action continuation) => Engine.Timers.Add((_seconds, continuation));

        public void GetResult() { }
    }
}
