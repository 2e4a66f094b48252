/*
 * Base for nodes of a model tree in which each node links to its parent. Setting a node's change
 * status pushes a matching status up through its ancestors, and the owning project and document
 * are found by walking the same links upward. Id search is left to subclasses, with a helper that
 * asks children in list order.
 */
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;


#pragma warning disable CS8766
#pragma warning disable CS8618

namespace MiriLia.NsModules.Model
{
    public abstract class TreeViewElementBase : ViewModelBase
    {
        public abstract void SetUnmodified();


        public virtual string Id { get; set; } = string.Empty;
        private string _name = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public ModifyStatus Status
        {
            get => _status;
            // Changed or added is copied to the parent, whose setter repeats this up to the root;
            // a deleted child leaves its parent changed. Any other value touches only this node.
            // Ancestors notify before this node does.
            set
            {
                _status = value;
                if (Parent != null)
                {
                    if (value == ModifyStatus.changed || value == ModifyStatus.added)
                    {
                        this.Parent.Status = value;
                    }
                    if (value == ModifyStatus.deleted)
                    {
                        this.Parent.Status = ModifyStatus.changed;
                    }
                }
                OnPropertyChanged(nameof(Status));
            }
        }

        private ModifyStatus _status;
        [Newtonsoft.Json.JsonIgnore]
        public TreeViewElementBase? Parent { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public NsProject? Project
        {
            // Only a root that is an NsProject yields a result; an NsProject with a parent defers
            // to that parent, and any other root gives null.
            get
            {
                NsProject? project = null;
                if (Parent == null)
                {
                    if (this is NsProject p)
                    {
                        project = p;
                    }
                }
                else
                {
                    project = Parent.Project;
                }
                return project;
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public NsDocument? Document
        {
            // Returns the nearest NsDocument, this node included, or null if none lies on the path
            // to the root.
            get
            {
                NsDocument? document = null;
                if (this is NsDocument p)
                {
                    document = p;
                }
                else
                {
                    document = Parent?.Document;
                }
                return document;
            }
        }
        public virtual string Name { get => _name; set { _name = value; OnPropertyChanged(nameof(Name)); } }

        [Newtonsoft.Json.JsonIgnore]
        public object OriginalComponent => this;

        public abstract TreeViewElementBase? FindElementById(string id);

        /// <summary>
        /// Stops at the first non-null hit in list order; an empty list gives null.
        /// </summary>
        protected static TreeViewElementBase? FindElementById(string id, List<TreeViewElementBase> list)
        {
            TreeViewElementBase? ret = null;
            foreach (var l in list)
            {
                ret = l.FindElementById(id);
                if (ret != null)
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// A single Misura is created on first access and shared by every caller of FallBackValue.
        /// </summary>
        private static readonly Lazy<TreeViewElementBase> _instance = new Lazy<TreeViewElementBase>(() => new Misura());

        public static TreeViewElementBase FallBackValue => _instance.Value;
        public TreeViewElementBase()
        {
            Parent = null;
        }
    }

    public class ElementBase : TreeViewElementBase
    {
        /// <summary>
        /// With no children to search, it returns null for any id, its own included.
        /// </summary>
        public override TreeViewElementBase? FindElementById(string id) => null;

        public override void SetUnmodified()
        {
        }
    }
}
