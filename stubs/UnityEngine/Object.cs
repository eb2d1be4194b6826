// Stand-in for the Unity engine's objects: Object, GameObject, Component, Transform, RectTransform,
// Behaviour and MonoBehaviour, with their life (Awake, OnEnable, Start, Update, OnDisable), Destroy and Instantiate.
// Not Unity: a plain model of what the game's scripts rely on; Host runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;

        public virtual string name { get; set; }

        // Unity の Object と同じく、破棄済みのものは null と等しい
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Destruction happens at once here, while Unity waits until the end of the current frame.
        /// OnDestroy is never sent; a live script gets only OnDisable, through Remove and Sync.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.Detach();
                foreach (GameObject node in go.Subtree())
                {
                    node.destroyed = true;
                    foreach (Component c in node.components.ToArray())
                    {
                        c.Remove();
                    }
                }
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.Remove();
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (Object o in map.Values)
            {
                if (o is Component c)
                {
                    for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    {
                        // Every instance field is copied here, private ones without SerializeField
                        // included, unlike Unity, whose clone keeps only serialized fields.
                        // NonSerialized fields keep the shallow value from MemberwiseClone rather
                        // than being reset.
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if ((f.Attributes & FieldAttributes.NotSerialized) == 0)
                            {
                                f.SetValue(c, CopyValue(f.GetValue(c), map));
                            }
                        }
                    }
                }
            }
            GameObject.roots.Add(copy);
            copy.Refresh();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, null);
            go.tag = source.tag;
            go.active = source.active;
            map[source] = go;
            foreach (Component c in source.components)
            {
                var copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                if (copy is MonoBehaviour mb)
                {
                    mb.live = mb.awoken = mb.started = false;
                }
                if (copy is Transform t)
                {
                    go.transform = t;
                    t.children = new List<Transform>();
                    t.parentTransform = parent;
                }
                go.components.Add(copy);
                map[c] = copy;
            }
            parent?.children.Add(go.transform);
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        // 複製の中を指す参照は複製へ、リストとイベントは別物に
        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (value is Events.UnityEventBase e)
            {
                return e.CopyFor(map);
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal static List<GameObject> roots = new List<GameObject>();

        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true;
        public string tag = "Untagged";

        public Transform transform { get; internal set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// A new object gets a RectTransform here, while Unity gives a plain Transform.
        /// </summary>
        public GameObject(string name) : this(name, new RectTransform())
        {
            roots.Add(this);
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            if (transform != null)
            {
                this.transform = transform;
                transform.gameObject = this;
                components.Add(transform);
            }
        }

        public void SetActive(bool value)
        {
            if (active != value)
            {
                active = value;
                Refresh();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            T c = Activator.CreateInstance<T>();
            c.gameObject = this;
            components.Add(c);
            Refresh();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            foreach (GameObject go in Subtree())
            {
                if (go.activeInHierarchy)
                {
                    found.AddRange(go.GetComponents<T>());
                }
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null)
                {
                    received = true;
                    ParameterInfo[] ps = m.GetParameters();
                    m.Invoke(c, ps.Length == 0 ? null : new[] { Convert.ChangeType(value, ps[0].ParameterType) });
                }
            }
            if (!received)
            {
                Debug.Log("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Every())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// An unknown tag simply gives an empty array in this stub, while Unity throws for a tag
        /// that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var found = new List<GameObject>();
            foreach (GameObject go in Every())
            {
                if (go.tag == tag && go.activeInHierarchy)
                {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }

        // 全オブジェクトを階層順に
        internal static List<GameObject> Every()
        {
            var all = new List<GameObject>();
            foreach (GameObject root in roots.ToArray())
            {
                all.AddRange(root.Subtree());
            }
            return all;
        }

        internal List<GameObject> Subtree()
        {
            var list = new List<GameObject> { this };
            foreach (Transform child in transform.children.ToArray())
            {
                list.AddRange(child.gameObject.Subtree());
            }
            return list;
        }

        internal void Detach()
        {
            if (transform.parent == null)
            {
                roots.Remove(this);
            }
            else
            {
                transform.parent.children.Remove(transform);
                transform.parentTransform = null;
            }
        }

        // 有効状態が変わったスクリプトへ Awake / OnEnable / OnDisable を送る
        internal void Refresh()
        {
            foreach (GameObject go in Subtree())
            {
                foreach (Component c in go.components.ToArray())
                {
                    (c as MonoBehaviour)?.Sync();
                }
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] GameObject owner;

        public GameObject gameObject { get { return owner; } internal set { owner = value; } }
        public Transform transform { get { return owner.transform; } }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        internal virtual void Remove()
        {
            destroyed = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        Vector3 euler;

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } }
        public int childCount { get { return children.Count; } }

        /// <summary>
        /// World position here is only the sum of local positions up the chain, so parent rotation
        /// and scale have no effect, unlike Unity.
        /// </summary>
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        // 各軸を [0, 360) に収める
        public Vector3 eulerAngles
        {
            get { return euler; }
            set { euler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
        }

        static float Wrap(float angle)
        {
            angle %= 360f;
            return angle < 0 ? angle + 360f : angle;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            gameObject.Detach();
            parentTransform = newParent;
            if (newParent == null)
            {
                GameObject.roots.Add(gameObject);
            }
            else
            {
                newParent.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = world;
            }
            gameObject.Refresh();
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            return parent == null ? GameObject.roots.IndexOf(gameObject) : parent.children.IndexOf(this);
        }

        /// <summary>
        /// A root object has a null parent, so this throws here, while Unity also reorders root
        /// objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = parent.children;
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>
        /// Only a direct child whose name matches exactly is found, while Unity also takes a "/"
        /// path down through descendants.
        /// </summary>
        public Transform Find(string childName)
        {
            return children.Find(c => c.name == childName);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is only a stored field: Sync looks only at the object's active state, so setting it
        /// false sends no OnDisable and stops nothing, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        [NonSerialized] internal bool live, awoken, started;

        internal void Sync()
        {
            bool want = !destroyed && gameObject.activeInHierarchy;
            if (want && !live)
            {
                live = true;
                if (!awoken)
                {
                    awoken = true;
                    Message("Awake");
                }
                Message("OnEnable");
            }
            else if (!want && live)
            {
                live = false;
                Message("OnDisable");
                Host.StopCoroutines(this, null);
            }
        }

        internal override void Remove()
        {
            base.Remove();
            Sync();
        }

        // Start / Update などを名前で呼ぶ（private も）。例外は Unity と同じく記録して続ける
        internal void Message(string methodName)
        {
            string key = GetType().FullName + "." + methodName;
            if (!messages.TryGetValue(key, out MethodInfo m))
            {
                m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m != null)
            {
                Host.Guard(() => m.Invoke(this, null));
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { Convert.ChangeType(value, ps[0].ParameterType) };
            return Host.StartCoroutine(this, (IEnumerator)m.Invoke(this, args), methodName);
        }

        public void StopCoroutine(string methodName)
        {
            Host.StopCoroutines(this, methodName);
        }

        public void Invoke(string methodName, float time)
        {
            Host.Later(this, methodName, time);
        }
    }
}
