// Stands in for the Unity engine: its objects, GameObjects and components, only as far as the scripts in
// src/ call them. The frames that drive them are in Host.cs.
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void Destroy(Object obj)
        {
            Host.toDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Host.Kill(obj);
        }

        /// <summary>
        /// A Component argument throws here, whereas Unity keeps that component's GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            ((GameObject)obj).kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Host.Find<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.Find<T>().ToArray();
        }

        // Copies the original's GameObject with its components' field values.
        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a Component can be given; a GameObject original throws InvalidCastException
            // here, though Unity accepts one.
            GameObject source = ((Component)(Object)original).gameObject;
            GameObject copy = new GameObject(source.name + "(Clone)");
            T result = null;
            // This copies only this object's components, not its children or its Transform values.
            // Fields are copied shallowly, so a field pointing at the original's components still
            // points there, whereas Unity clones the whole hierarchy and points such references at
            // the clones.
            foreach (Component c in source.components.Where(c => !(c is Transform)).ToList())
            {
                Component clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                clone.awoken = clone.started = false;
                copy.components.Add(clone);
                Host.Added(clone);
                if (c == (Object)original)
                    result = (T)(Object)clone;
            }
            return result;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;

        public string tag;

        public bool activeSelf { get; private set; } = true;

        public Transform transform { get; private set; }

        internal bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject(string name)
        {
            this.name = name;
            Host.objects.Add(this);
            AddComponent<Transform>();
        }

        // A Transform added later (a RectTransform) takes the place of the one the object has.
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            if (c is Transform t)
            {
                if (transform != null)
                {
                    t.parent = transform.parent;
                    components.Remove(transform);
                }
                transform = t;
            }
            components.Add(c);
            Host.Added(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            // Neither OnEnable nor OnDisable is sent, as Unity would send them; activating sends
            // only any Awake still due.
            activeSelf = value;
            if (value)
                Host.AwakeTree(this);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag just gives null here, whereas Unity throws for a tag not in its tag
            // list.
            return Host.objects.FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine)
        {
            Host.StartCoroutine(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            Host.invokes.Add(new Host.Call { owner = this, method = methodName, at = Host.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            Host.invokes.RemoveAll(call => call.owner == this && call.method == methodName);
        }
    }

    public class Transform : Component
    {
        // Set by the host while it builds a scene.
        public Transform parent { get; set; }

        public Transform root
        {
            get { return parent == null ? this : parent.root; }
        }

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Quaternion rotation { get; set; }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    public class Canvas : Behaviour
    {
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material material { get; set; } = new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
