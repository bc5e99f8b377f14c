// Stand-in for the game engine: objects, components, transforms and behaviours with their routines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] string objectName = "";
        // Set by Destroy: the object goes at the end of the frame and its routines stop at once.
        [NonSerialized] internal bool pending;
        [NonSerialized] internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Copy(original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Copy(original, null);
            Transform t = copy is GameObject g ? g.transform : ((Component)(Object)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        /// <summary>Copies the whole tree with every component; references into the tree lead into the copy.</summary>
        static T Copy<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform))
                    CopyFields(c, pair.Value, map);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, false);
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
                map[c] = copy.AddComponent(c.GetType());
            foreach (Transform child in source.transform)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field not marked NonSerialized is copied here, including private
                    // fields without SerializeField. Lists, arrays and objects outside the tree
                    // are shared by reference. Unity's Instantiate copies only serialized fields
                    // and gives the clone its own copies of serialized lists and arrays.
                    if (f.IsNotSerialized) continue;
                    object value = f.GetValue(from);
                    if (value is UnityEventBase e) value = e.Copy(o => map.TryGetValue(o, out object m) ? m : o);
                    else if (value != null && map.TryGetValue(value, out object mapped)) value = mapped;
                    f.SetValue(to, value);
                }
        }

        public static void Destroy(Object obj)
        {
            if (Dead(obj)) return;
            obj.MarkPending();
            Engine.destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!Dead(obj)) obj.DestroyNow();
        }

        internal virtual void MarkPending() { pending = true; }
        internal virtual void DestroyNow() { pending = destroyed = true; }
    }

    public class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] Transform own;
        [NonSerialized] bool active = true;

        /// <summary>A new object stands at the root of the scene.</summary>
        public GameObject(string name) : this(name, true) { }

        /// <summary>A root object outside the scene, such as a bundle's model, is made with inScene false.</summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            own = new Transform { owner = this };
            components.Add(own);
            if (inScene) Engine.roots.Add(this);
        }

        public Transform transform { get { return own; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (own.parent == null || own.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only the flag changes here: no OnEnable or OnDisable runs and running routines go on.
        /// Unity sends those messages and stops the object's coroutines when it is deactivated.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AddComponent(Type type)
        {
            // Awake and OnEnable are not run inside this method. Unity's AddComponent runs them
            // before returning when the object is active.
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
            return c;
        }

        public T GetComponent<T>() { return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                found.AddRange(components.Where(c => !c.destroyed).OfType<T>());
                foreach (Transform child in own) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
            return found.ToArray();
        }

        /// <summary>The first object of that name that is active in the scene.</summary>
        public static GameObject Find(string name)
        {
            // Only a plain name matches here. Unity's Find also accepts a path with slashes, which
            // in this stub matches no object unless its own name contains those slashes.
            return Engine.Everything().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal override void MarkPending()
        {
            base.MarkPending();
            components.ForEach(c => c.pending = true);
            foreach (Transform child in own) child.gameObject.MarkPending();
        }

        internal override void DestroyNow()
        {
            own.SetParent(null, false);
            Engine.roots.Remove(this);
            Gone();
        }

        void Gone()
        {
            components.OfType<MonoBehaviour>().ToList().ForEach(b => Engine.Call(b, "OnDestroy"));
            base.DestroyNow();
            components.ForEach(c => c.pending = c.destroyed = true);
            foreach (Transform child in own) child.gameObject.Gone();
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        internal override void DestroyNow()
        {
            // A component destroyed on its own gets no OnDestroy call here, while Unity calls
            // OnDestroy on a MonoBehaviour destroyed alone too.
            base.DestroyNow();
            owner.components.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] Transform up;
        [NonSerialized] List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        internal Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent { get { return up; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        /// <summary>
        /// The local position, rotation and scale are kept, so the world pose can change. Unity's
        /// SetParent(parent) keeps the world pose by default.
        /// </summary>
        public void SetParent(Transform parent) { SetParent(parent, true); }

        internal void SetParent(Transform parent, bool toScene)
        {
            if (up != null) up.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            up = parent;
            if (up != null) up.children.Add(this);
            else if (toScene) Engine.roots.Add(gameObject);
        }

        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale, p = up == null ? new Vector3(1, 1, 1) : up.lossyScale;
                return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
            }
        }

        public Vector3 position
        {
            get
            {
                if (up == null) return localPosition;
                Vector3 s = up.lossyScale, p = localPosition;
                return up.position + up.rotation * new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
            }
            set
            {
                if (up == null) { localPosition = value; return; }
                Vector3 s = up.lossyScale, p = Quaternion.Inverse(up.rotation) * (value - up.position);
                localPosition = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get { return up == null ? localRotation : up.rotation * localRotation; }
            set { localRotation = up == null ? value : Quaternion.Inverse(up.rotation) * value; }
        }

        /// <summary>Setting it turns the object to face that way, keeping +y up.</summary>
        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        /// <summary>Degrees, about the object's own axes.</summary>
        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
        public void Rotate(Vector3 axis, float degrees) { localRotation = localRotation * Quaternion.AngleAxis(degrees, axis); }
    }

    public class MonoBehaviour : Component
    {
        [NonSerialized] internal bool started;

        /// <summary>Runs the routine up to its first yield, then resumes it after Update in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.routines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine) { routine.done = true; }

        /// <summary>Stops the routine this behaviour started from that enumerator.</summary>
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.routines.Where(c => c.owner == this && c.routine == routine))
                c.done = true;
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal bool done;
        internal IEnumerator routine;
        int frame;
        float time;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready { get { return !done && !owner.pending && Engine.frame >= frame && Time.time >= time - 1e-4f; } }

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                done = true;
                return;
            }
            frame = Engine.frame + 1;
            // Any yielded value other than WaitForSeconds waits a single frame, a Coroutine
            // included. In Unity, yielding a Coroutine waits until that routine has finished.
            time = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }
    }
}
