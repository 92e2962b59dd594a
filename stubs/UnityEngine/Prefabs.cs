// Stand-in for the Unity engine (not available here): the prefab list (<ResourcesRoot>/prefabs.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using UnityEngine.UI;

namespace UnityEngine
{
    // The prefab list: a JSON array of entries, each for a "path" (or "paths") that Resources.Load gives as a
    // GameObject prefab. A prefab is built as an asset (not in the scene: no messages, not found; only for
    // Instantiate), its root named after the path's last segment:
    // - "tag": the root's tag;
    // - "components": each { "type", "at", "props", "fields" }: "type" an engine class name (BoxCollider2D...) or a
    //   project class full name; "at" the child path it goes on (default the root); "props" engine component
    //   properties by name (true/false, [x,y] or [x,y,z] for vectors, a Resources path for an asset); "fields" a
    //   project component's public field -> child path, given the component of the field's type there (an engine
    //   one is added if missing), as the Unity inspector would set it;
    // - "clicks": child path -> "Type.Method": a persistent call in that child's Button.onClick to a parameterless
    //   method of the root's component of that type (or a subclass), as a prefab wires it;
    // - "children": child path -> { "active": false }: children that start hidden.
    internal static class Prefabs
    {
        static Dictionary<string, JsonElement> s_Entries;

        // null when the list lacks the path.
        internal static GameObject Build(string path) => Entries.TryGetValue(path, out JsonElement entry) ? BuildEntry(path, entry) : null;

        static Dictionary<string, JsonElement> Entries
        {
            get
            {
                if (s_Entries != null) return s_Entries;
                s_Entries = new Dictionary<string, JsonElement>();
                string file = Path.Combine(EngineLoop.ResourcesRoot, "prefabs.json");
                foreach (JsonElement entry in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateArray())
                {
                    if (entry.TryGetProperty("path", out JsonElement p)) s_Entries[p.GetString()] = entry;
                    if (entry.TryGetProperty("paths", out JsonElement ps))
                        foreach (JsonElement one in ps.EnumerateArray()) s_Entries[one.GetString()] = entry;
                }
                return s_Entries;
            }
        }

        static GameObject BuildEntry(string path, JsonElement entry)
        {
            var root = new GameObject(path.Substring(path.LastIndexOf('/') + 1), true);
            if (entry.TryGetProperty("tag", out JsonElement tag)) root.tag = tag.GetString();

            var added = new List<(Component c, JsonElement spec)>();
            if (entry.TryGetProperty("components", out JsonElement comps))
                foreach (JsonElement spec in comps.EnumerateArray())
                {
                    string at = spec.TryGetProperty("at", out JsonElement atE) ? atE.GetString() : "";
                    Component c = root.m_Transform.Find(at).gameObject.AddComponentInternal(ResolveType(spec.GetProperty("type").GetString()), false);
                    if (spec.TryGetProperty("props", out JsonElement props))
                        foreach (JsonProperty prop in props.EnumerateObject()) SetMember(c, prop.Name, prop.Value);
                    added.Add((c, spec));
                }

            foreach ((Component c, JsonElement spec) in added)
                if (spec.TryGetProperty("fields", out JsonElement fields))
                    foreach (JsonProperty field in fields.EnumerateObject())
                    {
                        FieldInfo f = c.GetType().GetField(field.Name);
                        GameObject go = root.m_Transform.Find(field.Value.GetString()).gameObject;
                        f.SetValue(c, go.GetComponentOrPlaceholder(f.FieldType));
                    }

            if (entry.TryGetProperty("clicks", out JsonElement clicks))
                foreach (JsonProperty click in clicks.EnumerateObject())
                {
                    string call = click.Value.GetString();
                    int dot = call.LastIndexOf('.');
                    Component target = root.FindComponent(ResolveType(call.Substring(0, dot)));
                    var button = (Button)root.m_Transform.Find(click.Name).gameObject.GetComponentOrPlaceholder(typeof(Button));
                    button.onClick.AddPersistentListener(target, call.Substring(dot + 1));
                }

            if (entry.TryGetProperty("children", out JsonElement children))
                foreach (JsonProperty child in children.EnumerateObject())
                    root.m_Transform.Find(child.Name).gameObject.m_ActiveSelf = child.Value.GetProperty("active").GetBoolean();
            return root;
        }

        // An engine class by name, else a project class by full name in the assemblies of the engine's load context.
        static Type ResolveType(string name)
        {
            Assembly engine = typeof(World).Assembly;
            foreach (Type t in engine.GetTypes())
                if (t.Name == name) return t;
            foreach (Assembly asm in AssemblyLoadContext.GetLoadContext(engine).Assemblies)
            {
                Type type = asm.GetType(name, false);
                if (type != null) return type;
            }
            return null;
        }

        static void SetMember(Component c, string name, JsonElement value)
        {
            PropertyInfo p = c.GetType().GetProperty(name);
            p.SetValue(c, Convert(value, p.PropertyType));
        }

        static object Convert(JsonElement v, Type t)
        {
            if (t == typeof(bool)) return v.GetBoolean();
            if (typeof(Object).IsAssignableFrom(t)) return Resources.Load(v.GetString(), t);
            var n = new List<float>();
            foreach (JsonElement e in v.EnumerateArray()) n.Add(e.GetSingle());
            if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
            return new Vector3(n[0], n[1], n[2]);
        }
    }
}
