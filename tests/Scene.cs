/*
 * Makes components and prefabs for tests with their fields filled. Make builds the object
 * inactive, so Awake runs only after Fill and the builder's set have run. Prefab does the same on
 * an engine prefab for Instantiate to copy. Fill walks the component's own classes and gives each
 * empty public field a placeholder from Placeholder. Placeholder recurses into arrays, lists and
 * serializable classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds components as a scene holds them: the public fields the inspector would set are filled
/// before Awake with blank placeholders (a child object with the component a field asks for, a
/// blank material, five entries for a list), and a builder may set values of its own.
/// </summary>
public static class Scene
{
    public const int ListSize = 5;

    public static T Make<T>(GameObject parent = null, Action<T> set = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // The object is kept inactive while the component is added, so Awake waits for the
        // SetActive(true) below.
        go.SetActive(false);
        if (parent != null) go.transform.parent = parent.transform;
        T c = go.AddComponent<T>();
        Fill(c, go);
        set?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>A prefab with the component, its fields filled, for Instantiate to copy.</summary>
    public static GameObject Prefab<T>(string name, Action<T> set = null) where T : Component
    {
        GameObject p = Engine.Prefab(name);
        T c = p.AddComponent<T>();
        Fill(c, p);
        set?.Invoke(c);
        return p;
    }

    public static void Fill(object target, GameObject owner)
    {
        // Walks up from the runtime type and stops at the first type from UnityEngine's assembly,
        // so fields of MonoBehaviour and its bases are left alone. DeclaredOnly makes each field
        // come up once, at the class that declares it.
        for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                object v = f.GetValue(target);
                // Only null fields and empty lists are filled. An empty array is kept as it is,
                // and any value already set is never replaced.
                if (v == null || (v is IList l && l.Count == 0 && !f.FieldType.IsArray))
                {
                    object made = Placeholder(f.FieldType, f.Name, owner);
                    // When there is no placeholder for a type, such as int, the field keeps its
                    // value.
                    if (made != null) f.SetValue(target, made);
                }
            }
    }

    static object Placeholder(Type type, string name, GameObject owner)
    {
        if (type == typeof(string)) return "";
        if (type == typeof(GameObject)) return World.Child(owner, name);
        if (type == typeof(Transform)) return World.Child(owner, name).transform;
        if (type == typeof(Material)) return new Material((Shader)null);
        if (type == typeof(Texture)) return new Texture2D(1, 1);
        if (typeof(Component).IsAssignableFrom(type))
        {
            // The base types Collider, Renderer and UITweener are replaced by BoxCollider,
            // MeshRenderer and TweenScale before being added.
            Type concrete = type == typeof(Collider) ? typeof(BoxCollider) : type == typeof(Renderer) ? typeof(MeshRenderer)
                : type == typeof(UITweener) ? typeof(TweenScale) : type;
            return World.Child(owner, name).AddComponent(concrete);
        }
        Type item = type.IsArray ? type.GetElementType()
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        if (item != null)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
            // Entries are named after the field plus an index: a field goldPiles gets children
            // goldPiles0 to goldPiles4, which is what the stage builder in PirateKingTests
            // positions. Items with no placeholder get their type's default.
            for (int i = 0; i < ListSize; i++) list.Add(Placeholder(item, name + i, owner) ?? Default(item));
            if (!type.IsArray) return list;
            // An array is made by copying the filled list into a new array of the same length.
            Array a = Array.CreateInstance(item, ListSize);
            list.CopyTo(a, 0);
            return a;
        }
        // A serializable class with a parameterless constructor is created and filled recursively,
        // and its placeholders hang under the same owner.
        if (type.IsClass && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null)
        {
            object o = Activator.CreateInstance(type);
            Fill(o, owner);
            return o;
        }
        return null;
    }

    /// <summary>
    /// Value types get their zero value, reference types null.
    /// </summary>
    static object Default(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
}
