// Stand-in for the ERP host API (Soneta.Business.UI, Soneta.Config, Soneta.Tools): page and dialog types,
// the settings tree and the file storage of the host.
using System;
using System.Collections.Generic;
using System.IO;
using Soneta.Business;

namespace Soneta.Business.UI
{
    public interface ICommittable
    {
        object OnCommitting(Context cx);
        object OnCommitted(Context cx);
    }

    public delegate void ContextEventHandler(object sender, ContextEventArgs args);
    public delegate void CreateViewEventHandler(object sender, CreateViewEventArgs args);

    public class ContextEventArgs : EventArgs
    {
        public Context Context { get; set; }
    }

    public class CreateViewEventArgs : EventArgs
    {
        public Context Context { get; set; }
        public object DataSource { get; set; }
    }

    public class ActionEventArgs : EventArgs
    {
        public enum Actions
        {
            Default,
            Delete
        }

        public Actions Action { get; set; }
        public object FocusedData { get; set; }
        public Context Context { get; set; }
    }

    /// <summary>A list on a page: the host raises its events.</summary>
    public class ViewInfo
    {
        public event ContextEventHandler InitContext;
        public event CreateViewEventHandler CreateView;
        public event EventHandler<ActionEventArgs> Action;
        public NewRowAttribute[] NewRows { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class NewRowAttribute : Attribute
    {
        public NewRowAttribute(string caption, Type type)
        {
            Caption = caption;
            Type = type;
        }

        public string Caption { get; }
        public Type Type { get; }
    }

    /// <summary>Asks the user for a T and hands it to the function.</summary>
    public class QueryContextInformation
    {
        public Context Context { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// This stub drops the function and returns an empty object, so no one is asked and the
        /// function is never called; in enova365 the host asks the user for a T and passes it to
        /// the function.
        /// </summary>
        public static QueryContextInformation Create<T>(Func<T, object> function) => new QueryContextInformation();
    }

    public enum MessageBoxInformationType
    {
        Information,
        Warning,
        Error
    }

    public class MessageBoxInformation
    {
        public MessageBoxInformation(object owner)
        {
        }

        public string Caption { get; set; }
        public string Text { get; set; }
        public MessageBoxInformationType Type { get; set; }
    }
}

namespace Soneta.Config
{
    public enum CfgNodeType
    {
        Directory,
        Leaf
    }

    public enum AttributeType
    {
        String,
        Integer,
        Boolean,
        _boolean,
        _guid
    }

    /// <summary>The settings tree of the database.</summary>
    public class CfgManager
    {
        public CfgManager(Session session)
        {
            Root = session.Login.Database.Config;
        }

        public CfgNode Root { get; }
    }

    public class CfgNode
    {
        readonly List<CfgNode> nodes = new List<CfgNode>();
        internal readonly List<CfgAttribute> Attributes = new List<CfgAttribute>();

        internal CfgNode(string name)
        {
            Name = name;
        }

        public string Name { get; }
        /// <summary>
        /// The create flag is ignored here and in FindAttribute, so a missing node or attribute
        /// gives null; in enova365 a true value makes it when it is missing.
        /// </summary>
        public CfgNode FindSubNode(string name, bool create) => nodes.Find(n => n.Name == name);

        public CfgNode AddNode(string name, CfgNodeType type)
        {
            var node = new CfgNode(name);
            nodes.Add(node);
            return node;
        }

        public CfgAttribute FindAttribute(string name, bool create) => Attributes.Find(a => a.Name == name);

        public CfgAttribute AddAttribute(string name, AttributeType type, object value)
        {
            var attribute = new CfgAttribute(this, name, type) { Value = value };
            Attributes.Add(attribute);
            return attribute;
        }
    }

    public class CfgAttribute
    {
        readonly CfgNode node;

        internal CfgAttribute(CfgNode node, string name, AttributeType type)
        {
            this.node = node;
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public AttributeType Type { get; }
        public object Value { get; set; }
        public void Delete() => node.Attributes.Remove(this);
    }
}

namespace Soneta.Tools
{
    public interface IStorageProvider
    {
        Stream GetStreamReader(string path);
        Stream GetStreamWriter(string path, IStorageContext context);
        IEnumerable<IStorageContext> GetContexts(bool all);
    }

    public interface IStorageContext
    {
        string Name { get; }
    }
}
