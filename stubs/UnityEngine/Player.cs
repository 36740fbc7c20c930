// Not Unity's API: the driver of this stand-in for the Unity engine, for the host's part (the
// example, the tests). The thread that plays the frames is the main thread.
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        private static readonly MainThreadContext Context = new MainThreadContext();

        /// <summary>
        /// Makes the calling thread the main thread: await continuations come back to it, in Frame.
        /// </summary>
        public static void Enter() => SynchronizationContext.SetSynchronizationContext(Context);

        /// <summary>
        /// The input of the next frame: strings are buttons that go down, KeyCodes keys and ints
        /// mouse buttons that go up.
        /// </summary>
        public static void Next(params object[] input) => Input.ThisFrame.UnionWith(input);

        /// <summary>
        /// Plays one frame: Update on every enabled behaviour of an active object, then one step of
        /// each coroutine that was running before it, then the continuations posted to the main thread.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60)
        {
            Enter();
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var coroutines = Coroutine.Running.ToArray();
            var behaviours = GameObject.All.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.Components).OfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
            foreach (var behaviour in behaviours)
            {
                if (behaviour) behaviour.Send("Update");
            }
            foreach (var coroutine in coroutines) coroutine.Step();
            Context.Run();
            Input.ThisFrame.Clear();
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

            public void Run()
            {
                while (_posted.TryDequeue(out var posted)) posted.Item1(posted.Item2);
            }
        }
    }
}
