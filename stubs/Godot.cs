// Stand-in for the Godot engine, which can't run on these machines: only the members the mod
// calls, with the engine's names, plus what a host needs to drive it (new SceneTree(),
// SceneTree.RunFrame(), Button.Click()). No scene file is read: ScriptManagerBridge registers the
// assembly's Node classes, and res://Name.tscn is the scene whose root is the class Name.
// GetNode<T>("%Name") that finds no such node makes it as a child of type T, named so, the first
// time. res:// is the program's base directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Class)]
    public class GlobalClassAttribute : Attribute;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute;

    public class MainLoop;

    public static class Engine
    {
        internal static MainLoop? MainLoop;

        public static MainLoop? GetMainLoop() => MainLoop;
    }

    public class SceneTree : MainLoop
    {
        internal static readonly Queue<Action> Deferred = new();

        public Window Root { get; } = new();
        public bool Paused { get; set; }

        public SceneTree()
        {
            Engine.MainLoop = this;
            Root.Enter(this);
        }

        /// <summary>The host's frame: runs the calls deferred until now, and those they defer.</summary>
        public void RunFrame()
        {
            while (Deferred.TryDequeue(out var call))
                call();
        }
    }

    public class Node
    {
        public enum ProcessModeEnum { Inherit, Pausable, WhenPaused, Always }

        private readonly List<Node> _children = [];
        private SceneTree? _tree;
        private bool _ready;
        internal Node? Parent;

        public string Name { get; set; } = "";
        public ProcessModeEnum ProcessMode { get; set; }

        public virtual void _Ready() { }

        public SceneTree GetTree() => _tree!;

        public void AddChild(Node child)
        {
            child.Parent = this;
            _children.Add(child);
            if (_tree != null)
                child.Enter(_tree);
        }

        /// <summary>Enters the tree; children are ready before their parent, each node once.</summary>
        internal void Enter(SceneTree tree)
        {
            _tree = tree;
            foreach (var child in _children.ToList())
                child.Enter(tree);
            if (_ready)
                return;
            _ready = true;
            _Ready();
        }

        public T GetNode<T>(string path) where T : Node, new()
        {
            var name = path.TrimStart('%');
            if (Find(name) is T found)
                return found;
            var node = new T { Name = name };
            AddChild(node);
            return node;
        }

        private Node? Find(string name) =>
            _children.Select(child => child.Name == name ? child : child.Find(name)).FirstOrDefault(node => node != null);

        /// <summary>Queues the call for the next frame; takes "add_child" as well as AddChild.</summary>
        public void CallDeferred(string method, params object?[] args)
        {
            var name = string.Concat(method.Split('_').Select(part => part.Length > 0 ? char.ToUpperInvariant(part[0]) + part[1..] : part));
            var target = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            SceneTree.Deferred.Enqueue(() => target.Invoke(this, args));
        }

        /// <summary>Whether the node takes input: its process mode, inherited up the tree, against the pause.</summary>
        internal bool CanProcess()
        {
            var node = this;
            while (node.ProcessMode == ProcessModeEnum.Inherit && node.Parent != null)
                node = node.Parent;
            return _tree is { } tree && node.ProcessMode switch
            {
                ProcessModeEnum.Always => true,
                ProcessModeEnum.WhenPaused => tree.Paused,
                _ => !tree.Paused,
            };
        }
    }

    public class Window : Node;

    public class Control : Node
    {
        public bool Visible { get; set; } = true;

        public void Show() => Visible = true;

        public void Hide() => Visible = false;
    }

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public class Button : Control
    {
        public string Text { get; set; } = "";

        public event Action? Pressed;

        /// <summary>The host's click: fires Pressed only when the button is visible and takes input.</summary>
        public void Click()
        {
            for (Node? node = this; node is Control control; node = node.Parent)
                if (!control.Visible)
                    return;
            if (CanProcess())
                Pressed?.Invoke();
        }
    }

    public class PackedScene(Type root)
    {
        public T Instantiate<T>() where T : Node
        {
            var node = (T)Activator.CreateInstance(root)!;
            node.Name = root.Name;
            return node;
        }
    }

    public static class ResourceLoader
    {
        public enum CacheMode { Reuse = 1 }

        private static Type? SceneRoot(string path) =>
            path.StartsWith("res://") && path.EndsWith(".tscn")
                ? Bridge.ScriptManagerBridge.Scripts.GetValueOrDefault(path[6..^5])
                : null;

        public static bool Exists(string path) => SceneRoot(path) != null;

        public static T? Load<T>(string path, string? typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class =>
            SceneRoot(path) is { } root ? new PackedScene(root) as T : null;
    }

    /// <summary>Holds the file open from Open until Dispose.</summary>
    public class FileAccess : IDisposable
    {
        public enum ModeFlags { Read = 1 }

        private readonly StreamReader _reader;

        private FileAccess(string path) => _reader = new StreamReader(path);

        private static string Globalize(string path) =>
            path.StartsWith("res://") ? Path.Combine(AppContext.BaseDirectory, path[6..]) : path;

        public static bool FileExists(string path) => File.Exists(Globalize(path));

        public static FileAccess? Open(string path, ModeFlags flags) =>
            FileExists(path) ? new FileAccess(Globalize(path)) : null;

        public string GetAsText() => _reader.ReadToEnd();

        public void Dispose() => _reader.Dispose();
    }
}

namespace Godot.Bridge
{
    public static class ScriptManagerBridge
    {
        internal static readonly Dictionary<string, Type> Scripts = new();

        /// <summary>Registers the assembly's Node classes as scripts, by class name.</summary>
        public static void LookupScriptsInAssembly(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(Node))))
                Scripts[type.Name] = type;
        }
    }
}
