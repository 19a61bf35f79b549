// Stand-in for the LayoutIO library (layout sections of a project file) and the PFS project loader
// (ProjectLoaderPFS.Interface.Service): the project file here is a BinaryFormatter image of the back-node data
// and the layout. Every value stored in layout dictionaries must therefore be serializable
// ([Serializable] classes, Color, enums, strings, numbers, nested Dictionary<string,object>, List<...>).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.LayoutIO;

namespace LANNOLOR.LayoutIO
{
    // Section -> item key -> the item's property dictionary.
    [Serializable]
    public class CommonLayoutManager
    {
        internal Dictionary<string, Dictionary<string, object>> Sections = new Dictionary<string, Dictionary<string, object>>();

        public Dictionary<string, object> ItemLayoutProperties(string section)
        {
            Dictionary<string, object> items;
            return Sections.TryGetValue(section, out items) ? items : null;
        }

        // Stores (or replaces) the item's properties; readers cast them back to Dictionary<string,object>.
        public void AddItemPropertyValuePair(string section, string key, IDictionary<string, object> value)
        {
            if (!Sections.ContainsKey(section)) Sections[section] = new Dictionary<string, object>();
            Sections[section][key] = value == null ? null : value as Dictionary<string, object> ?? new Dictionary<string, object>(value);
        }

        public void Clear() { Sections.Clear(); }
    }

    // A layout value that an object writes and reads itself: when saved, the instance's write method
    // (no arguments, returns IDictionary<string,object>) gives its content; when loaded, a new instance of
    // the same type gets it through the read method (one IDictionary<string,object> argument).
    // Without such methods the instance itself is serialized.
    [Serializable]
    public class DictionaryPfsNode : ISerializable
    {
        readonly string _read, _write;

        public DictionaryPfsNode(object instance, string readMethodName, string writeMethodName)
        {
            _instance = instance; _read = readMethodName; _write = writeMethodName;
        }

        object _instance;
        Type _type;

        // A loaded node reads its content into a new instance on first use, when the whole graph is deserialized.
        public object Instance
        {
            get
            {
                if (_type != null)
                {
                    var content = _instance;
                    _instance = Activator.CreateInstance(_type, true);
                    _type.GetMethod(_read, new[] { typeof(IDictionary<string, object>) }).Invoke(_instance, new[] { content });
                    _type = null;
                }
                return _instance;
            }
        }

        protected DictionaryPfsNode(SerializationInfo info, StreamingContext context)
        {
            _read = info.GetString("r"); _write = info.GetString("w");
            _type = (Type)info.GetValue("t", typeof(Type));
            _instance = info.GetValue("c", typeof(object));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var inst = Instance;
            var type = inst?.GetType();
            var m = type?.GetMethod(_write ?? "", Type.EmptyTypes);
            bool self = m != null && typeof(IDictionary<string, object>).IsAssignableFrom(m.ReturnType)
                        && type.GetMethod(_read ?? "", new[] { typeof(IDictionary<string, object>) }) != null;
            info.AddValue("r", _read); info.AddValue("w", _write);
            info.AddValue("t", self ? type : null, typeof(Type));
            info.AddValue("c", self ? m.Invoke(inst, null) : inst);
        }
    }
}

namespace LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service
{
    public interface IProjectFileOperations
    {
        CommonLayoutManager LayoutManager { get; }
    }

    // The project file: back-node data (section name -> data) and the layout manager's content.
    public class ProjectFile : IProjectFileOperations
    {
        [Serializable]
        class Content
        {
            public Dictionary<string, IProjectData> Nodes;
            public Dictionary<string, Dictionary<string, object>> Layout;
        }

        public CommonLayoutManager LayoutManager { get; } = new CommonLayoutManager();

        public void Save(string path, Dictionary<string, IProjectData> nodes)
        {
            using (var s = File.Create(path))
                new BinaryFormatter().Serialize(s, new Content { Nodes = nodes, Layout = LayoutManager.Sections });
        }

        // Reads a saved project: replaces the layout manager's content and returns the back-node data.
        public Dictionary<string, IProjectData> Load(string path)
        {
            Content c;
            using (var s = File.OpenRead(path))
                c = (Content)new BinaryFormatter().Deserialize(s);
            LayoutManager.Sections = c.Layout ?? new Dictionary<string, Dictionary<string, object>>();
            return c.Nodes ?? new Dictionary<string, IProjectData>();
        }
    }
}
