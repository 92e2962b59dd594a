// Stand-in for the Unity engine (not available here): the prefab list (<ResourcesRoot>/prefabs.json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using UnityEngine.UI;

namespace UnityEngine
{
    // The prefab list: a JSON array of entries (the format is fixed by the brief; // comments and trailing commas are
    // allowed). A prefab is built as an asset (not in the scene: no messages, not found, only for Instantiate) the
    // first time Resources.Load asks for its path; Resources caches it per path.
    // Rules:
    // - "path" or "paths" (one entry for several paths); the root is named after the path's last segment. A path
    //   listed twice: the later entry wins (with a warning). The file is read again when ResourcesRoot or the
    //   file's time changes.
    // - Every other key is checked when the prefab is built; an unknown key, type, field or property throws
    //   InvalidDataException("prefabs.json, prefab '<path>': ...").
    // - "components", in order: "type" is an engine class (UnityEngine... full name or plain name, e.g. BoxCollider2D,
    //   Text; Renderer -> MeshRenderer, Collider2D -> BoxCollider2D) or a project class full name (namespace.Name)
    //   found in the loaded assemblies. "at" = child path ("" or absent = the root); children along it are created.
    //   An engine component already on that object (e.g. Transform) is reused; a project component is always added
    //   (its constructor runs).
    // - "props": name -> value, set on the component: a writable property or a field, base classes included. Values
    //   convert to the member's type: numbers, bools, strings, enum names (or numbers), [x,y] / [x,y,z] / [x,y,z,w]
    //   for Vector2/3/4, [r,g,b(,a)] for Color, and a Resources path for an asset (Sprite, Texture, AudioClip,
    //   TextAsset...: what Resources.Load gives for that type). On a project component only public fields are allowed
    //   (those are what Instantiate copies).
    // - "fields": field name -> child path (or an array of paths for an array/List field), resolved after all
    //   components are added. GameObject fields get the object, component/interface fields the component of the
    //   field's type there; a missing engine component is added there, a missing project component is an error. On a
    //   project component the field must be public (Instantiate copies public fields only).
    // - "clicks": child path -> "Type.Method": a component on the root whose class (or a base class) has that full
    //   name; the child's Button (added if missing) gets a persistent call to that parameterless method.
    // - "children": child path -> { "tag": string, "active": bool }, applied last ("" = the root); missing children
    //   are created.
    internal static class Prefabs
    {
        const string FileName = "prefabs.json";

        static string s_File;
        static DateTime s_FileTime;
        static Dictionary<string, JsonElement> s_Entries = new Dictionary<string, JsonElement>();
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        static readonly JsonDocumentOptions s_JsonOptions = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        internal static bool Has(string path) => path != null && Entries.ContainsKey(path);

        internal static GameObject Build(string path)
        {
            if (!Entries.TryGetValue(path, out JsonElement entry)) return null;
            try { return BuildEntry(path, entry); }
            catch (Exception e) when (!(e is InvalidDataException))
            {
                throw new InvalidDataException(Prefix(path) + e.Message, e);
            }
        }

        static Dictionary<string, JsonElement> Entries
        {
            get
            {
                string root = EngineLoop.ResourcesRoot;
                string file = string.IsNullOrEmpty(root) ? null : Path.Combine(root, FileName);
                DateTime time = file != null && File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
                if (file == s_File && time == s_FileTime) return s_Entries;
                s_File = file;
                s_FileTime = time;
                s_Entries = time == DateTime.MinValue ? new Dictionary<string, JsonElement>() : ReadList(file);
                return s_Entries;
            }
        }

        static Dictionary<string, JsonElement> ReadList(string file)
        {
            var entries = new Dictionary<string, JsonElement>();
            JsonElement list;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), s_JsonOptions))
                    list = doc.RootElement.Clone();
            }
            catch (JsonException e)
            {
                throw new InvalidDataException(FileName + ": " + e.Message, e);
            }
            if (list.ValueKind != JsonValueKind.Array) throw new InvalidDataException(FileName + ": the top level must be an array");
            int index = 0;
            foreach (JsonElement entry in list.EnumerateArray())
            {
                if (entry.ValueKind != JsonValueKind.Object) throw new InvalidDataException(FileName + ": entry " + index + " is not an object");
                var paths = new List<string>();
                if (entry.TryGetProperty("path", out JsonElement p) && p.ValueKind == JsonValueKind.String) paths.Add(p.GetString());
                if (entry.TryGetProperty("paths", out JsonElement ps) && ps.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement one in ps.EnumerateArray())
                        if (one.ValueKind == JsonValueKind.String) paths.Add(one.GetString());
                if (paths.Count == 0) throw new InvalidDataException(FileName + ": entry " + index + " has no \"path\" or \"paths\"");
                foreach (string path in paths)
                {
                    if (entries.ContainsKey(path)) Debug.LogWarning(FileName + ": '" + path + "' is listed twice; the later entry is used");
                    entries[path] = entry;
                }
                index++;
            }
            return entries;
        }

        static string Prefix(string path) => FileName + ", prefab '" + path + "': ";

        static InvalidDataException Fail(string path, string message) => new InvalidDataException(Prefix(path) + message);

        static void CheckKeys(string path, JsonElement obj, string what, params string[] allowed)
        {
            if (obj.ValueKind != JsonValueKind.Object) throw Fail(path, what + " must be an object");
            foreach (JsonProperty p in obj.EnumerateObject())
                if (Array.IndexOf(allowed, p.Name) < 0)
                    throw Fail(path, "unknown key \"" + p.Name + "\" in " + what + " (allowed: " + string.Join(", ", allowed) + ")");
        }

        static string GetString(string path, JsonElement e, string what)
        {
            if (e.ValueKind != JsonValueKind.String) throw Fail(path, what + " must be a string");
            return e.GetString();
        }

        // ---- building ----

        static GameObject BuildEntry(string path, JsonElement entry)
        {
            CheckKeys(path, entry, "the entry", "path", "paths", "tag", "components", "clicks", "children");
            var root = new GameObject(path.Substring(path.LastIndexOf('/') + 1), true);
            if (entry.TryGetProperty("tag", out JsonElement tag)) root.tag = GetString(path, tag, "\"tag\"");

            var added = new List<(Component c, JsonElement spec)>();
            if (entry.TryGetProperty("components", out JsonElement comps))
            {
                if (comps.ValueKind != JsonValueKind.Array) throw Fail(path, "\"components\" must be an array");
                foreach (JsonElement spec in comps.EnumerateArray())
                {
                    CheckKeys(path, spec, "a component", "type", "at", "fields", "props");
                    if (!spec.TryGetProperty("type", out JsonElement typeName)) throw Fail(path, "a component has no \"type\"");
                    Type type = ResolveType(path, GetString(path, typeName, "\"type\""));
                    string at = spec.TryGetProperty("at", out JsonElement atE) ? GetString(path, atE, "\"at\"") : "";
                    GameObject go = root.m_Transform.Find(at).gameObject;
                    Component c = AddComponent(path, go, type);
                    if (spec.TryGetProperty("props", out JsonElement props))
                    {
                        if (props.ValueKind != JsonValueKind.Object) throw Fail(path, "\"props\" of " + type.Name + " must be an object");
                        foreach (JsonProperty prop in props.EnumerateObject()) SetMember(path, c, prop.Name, prop.Value);
                    }
                    added.Add((c, spec));
                }
            }

            foreach ((Component c, JsonElement spec) in added)
            {
                if (!spec.TryGetProperty("fields", out JsonElement fields)) continue;
                if (fields.ValueKind != JsonValueKind.Object) throw Fail(path, "\"fields\" of " + c.GetType().Name + " must be an object");
                foreach (JsonProperty field in fields.EnumerateObject()) SetField(path, root, c, field.Name, field.Value);
            }

            if (entry.TryGetProperty("clicks", out JsonElement clicks))
            {
                if (clicks.ValueKind != JsonValueKind.Object) throw Fail(path, "\"clicks\" must be an object");
                foreach (JsonProperty click in clicks.EnumerateObject()) AddClick(path, root, click.Name, GetString(path, click.Value, "a click"));
            }

            if (entry.TryGetProperty("children", out JsonElement children))
            {
                if (children.ValueKind != JsonValueKind.Object) throw Fail(path, "\"children\" must be an object");
                foreach (JsonProperty child in children.EnumerateObject())
                {
                    CheckKeys(path, child.Value, "child '" + child.Name + "'", "tag", "active");
                    GameObject go = root.m_Transform.Find(child.Name).gameObject;
                    if (child.Value.TryGetProperty("tag", out JsonElement ct)) go.tag = GetString(path, ct, "\"tag\"");
                    if (child.Value.TryGetProperty("active", out JsonElement ca))
                    {
                        if (ca.ValueKind != JsonValueKind.True && ca.ValueKind != JsonValueKind.False) throw Fail(path, "\"active\" must be true or false");
                        go.m_ActiveSelf = ca.GetBoolean();
                    }
                }
            }
            return root;
        }

        static Type ResolveType(string path, string name)
        {
            if (s_Types.TryGetValue(name, out Type cached)) return cached;
            Assembly engine = typeof(World).Assembly;
            Type type = engine.GetType(name, false);
            if (type == null)   // a project class: look in the assemblies of the engine's load context
                foreach (Assembly asm in AssemblyLoadContext.GetLoadContext(engine).Assemblies)
                {
                    if (asm == engine || asm.IsDynamic) continue;
                    type = asm.GetType(name, false);
                    if (type != null) break;
                }
            if (type == null)
                foreach (Type t in engine.GetTypes())
                    if (t.IsPublic && t.Name == name && typeof(Component).IsAssignableFrom(t)) { type = t; break; }
            if (type == null)
                throw Fail(path, "unknown component type '" + name + "' (give a project class by its full name, namespace.Name, or an engine class name)");
            if (!typeof(Component).IsAssignableFrom(type)) throw Fail(path, "'" + name + "' is not a component");
            s_Types[name] = type;
            return type;
        }

        static Component AddComponent(string path, GameObject go, Type type)
        {
            if (World.IsEngineType(type))
            {
                Type concrete = World.PlaceholderType(type);
                if (concrete == null) throw Fail(path, "cannot add the engine class " + type.Name);
                foreach (Component c in go.m_Components)
                    if (c.GetType() == concrete) return c;
                return go.AddComponentInternal(concrete, false);
            }
            if (type.IsAbstract) throw Fail(path, "cannot add the abstract class " + type.FullName);
            return go.AddComponentInternal(type, false);
        }

        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static void SetMember(string path, Component c, string name, JsonElement value)
        {
            bool project = !World.IsEngineType(c.GetType());
            for (Type t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                if (!project)
                {
                    PropertyInfo p = t.GetProperty(name, Declared);
                    if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
                    {
                        p.SetValue(c, Convert(path, value, p.PropertyType, name));
                        return;
                    }
                }
                FieldInfo f = t.GetField(name, Declared);
                if (f != null && !f.IsInitOnly && (!project || f.IsPublic))
                {
                    f.SetValue(c, Convert(path, value, f.FieldType, name));
                    return;
                }
            }
            throw Fail(path, project
                ? "no public field '" + name + "' on " + c.GetType().FullName + " (only public fields survive Instantiate)"
                : "no writable property or field '" + name + "' on " + c.GetType().Name);
        }

        static object Convert(string path, JsonElement v, Type t, string member)
        {
            try
            {
                if (v.ValueKind == JsonValueKind.Null && !t.IsValueType) return null;
                if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : throw new FormatException();
                if (t == typeof(bool)) return v.GetBoolean();
                if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
                if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
                if (typeof(Object).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.String)
                {
                    Object asset = Resources.Load(v.GetString(), t);
                    if (!ReferenceEquals(asset, null)) return asset;
                }
                if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Color))
                {
                    var n = new List<float>();
                    foreach (JsonElement e in v.EnumerateArray()) n.Add(e.GetSingle());
                    if (t == typeof(Vector2) && n.Count == 2) return new Vector2(n[0], n[1]);
                    if (t == typeof(Vector3) && (n.Count == 2 || n.Count == 3)) return new Vector3(n[0], n[1], n.Count == 3 ? n[2] : 0f);
                    if (t == typeof(Vector4) && n.Count == 4) return new Vector4(n[0], n[1], n[2], n[3]);
                    if (t == typeof(Color) && (n.Count == 3 || n.Count == 4)) return new Color(n[0], n[1], n[2], n.Count == 4 ? n[3] : 1f);
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is ArgumentException || e is OverflowException)
            {
            }
            throw Fail(path, "cannot set '" + member + "' (" + t.Name + ") from " + v.GetRawText());
        }

        static void SetField(string path, GameObject root, Component c, string name, JsonElement value)
        {
            FieldInfo f = null;
            for (Type t = c.GetType(); t != null && f == null && t != typeof(Object); t = t.BaseType) f = t.GetField(name, Declared);
            if (f == null || f.IsInitOnly) throw Fail(path, "no field '" + name + "' on " + c.GetType().FullName);
            if (!World.IsEngineType(c.GetType()) && !f.IsPublic)
                throw Fail(path, "field '" + name + "' of " + c.GetType().FullName + " is not public (only public fields survive Instantiate)");
            Type ft = f.FieldType;
            object result;
            if (value.ValueKind == JsonValueKind.String)
                result = Resolve(path, root, GetString(path, value, "a field path"), ft, name);
            else if (value.ValueKind == JsonValueKind.Array && (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonElement e in value.EnumerateArray()) items.Add(Resolve(path, root, GetString(path, e, "a field path"), et, name));
                if (ft.IsArray)
                {
                    Array a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    result = a;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(ft);
                    foreach (object o in items) list.Add(o);
                    result = list;
                }
            }
            else throw Fail(path, "field '" + name + "' needs a child path (or an array of paths for an array/List field)");
            f.SetValue(c, result);
        }

        static object Resolve(string path, GameObject root, string childPath, Type type, string field)
        {
            GameObject go = root.m_Transform.Find(childPath).gameObject;
            if (type == typeof(GameObject)) return go;
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                Component comp = go.FindComponent(type);
                if (ReferenceEquals(comp, null))
                {
                    Type concrete = World.PlaceholderType(type);
                    if (concrete != null) comp = go.AddComponentInternal(concrete, false);
                }
                if (ReferenceEquals(comp, null))
                    throw Fail(path, "field '" + field + "': no " + type.Name + " at '" + childPath + "' (list a project component in \"components\" with that \"at\")");
                return comp;
            }
            throw Fail(path, "field '" + field + "' is a " + type.Name + ", not a GameObject or a component");
        }

        static void AddClick(string path, GameObject root, string childPath, string call)
        {
            int dot = call.LastIndexOf('.');
            if (dot <= 0 || dot == call.Length - 1) throw Fail(path, "click '" + call + "' is not Type.Method");
            string typeName = call.Substring(0, dot), method = call.Substring(dot + 1);
            Component target = null;
            foreach (Component c in root.m_Components)
            {
                for (Type t = c.GetType(); t != null && target == null; t = t.BaseType)
                    if (t.FullName == typeName) target = c;
                if (target != null) break;
            }
            if (target == null) throw Fail(path, "click '" + call + "': no " + typeName + " component on the root");
            var button = (Button)root.m_Transform.Find(childPath).gameObject.GetComponentOrPlaceholder(typeof(Button));
            button.onClick.AddPersistentListener(target, method);
        }
    }
}
