// Stand-in for the Unity player's loop: frames of 1/30 s of game time (Start, Update, coroutines, Invoke),
// yield instructions, and a fresh scene on demand. Not Unity's API: the player stand-in and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<(MonoBehaviour owner, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        internal static double now;
        internal static KeyCode pendingKey, keyDown;

        // 例外はスクリプトの外へ出さずに記録する（Unity のコンソールと同じ）
        public static readonly List<Exception> Errors = new List<Exception>();
        public static bool QuitRequested { get; internal set; }

        public static GameObject[] Roots()
        {
            return GameObject.roots.ToArray();
        }

        public static void PressKey(KeyCode key)
        {
            pendingKey = key;
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 30); i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.frameCount++;
            now += 1.0 / 30;
            keyDown = pendingKey;
            pendingKey = KeyCode.None;
            var behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.Every())
            {
                behaviours.AddRange(go.GetComponents<MonoBehaviour>());
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.live && !mb.started)
                {
                    mb.started = true;
                    mb.Message("Start");
                }
                if (mb.live)
                {
                    mb.Message("Update");
                }
            }
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (coroutines.Contains(co) && co.Ready())
                {
                    co.Step();
                }
            }
            foreach (var call in invokes.ToArray())
            {
                if (call.at <= now + 1e-6)
                {
                    invokes.Remove(call);
                    if (!call.owner.destroyed)
                    {
                        call.owner.Message(call.method);
                    }
                }
            }
            keyDown = KeyCode.None;
        }

        // 全オブジェクトを消して新しいシーンに
        public static void Clear()
        {
            foreach (GameObject root in Roots())
            {
                Object.Destroy(root);
            }
            coroutines.Clear();
            invokes.Clear();
            Errors.Clear();
            now = 0;
            QuitRequested = false;
            pendingKey = keyDown = KeyCode.None;
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Errors.Add(inner);
                Console.Error.WriteLine("Exception: " + inner);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (!owner.live)
            {
                // Unity logs this message as an error; this stub sends it through Debug.Log.
                Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, name = name };
            coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            coroutines.RemoveAll(co => co.owner == owner && (name == null || co.name == name));
        }

        internal static void Later(MonoBehaviour owner, string method, float time)
        {
            invokes.Add((owner, method, now + time));
        }

        internal static void Finish(Coroutine co)
        {
            coroutines.Remove(co);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        object wait;
        int frame;
        double resumeAt;

        // 次のフレーム以降、待ち時間が過ぎ、通信が終わっていれば再開
        internal bool Ready()
        {
            if (Time.frameCount <= frame || Host.now + 1e-6 < resumeAt)
            {
                return false;
            }
            (wait as AsyncOperation)?.Wait();
            return true;
        }

        internal void Step()
        {
            bool more = false;
            Host.Guard(() => more = routine.MoveNext());
            if (!more)
            {
                Host.Finish(this);
                return;
            }
            wait = routine.Current;
            frame = Time.frameCount;
            resumeAt = wait is WaitForSeconds w ? Host.now + w.seconds : 0;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This is always true unless a subclass overrides it, while a Unity AsyncOperation reports
        /// false until its work is finished.
        /// </summary>
        public virtual bool isDone { get { return true; } }

        internal virtual void Wait()
        {
        }
    }

    public static class Time
    {
        public static float time { get { return (float)Host.now; } }
        /// <summary>
        /// This is fixed at 1/30 s, while Unity gives the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return 1f / 30; } }
        public static int frameCount { get; internal set; }
    }
}
