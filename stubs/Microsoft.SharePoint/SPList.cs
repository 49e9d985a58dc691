// Stand-in for SharePoint 2010's object model: lists, items, content types and item permissions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Each SPList and SPListItem is a fresh wrapper over shared ListData or ItemData, so wrappers
    /// made at different times see the same list. An item edits its own copy of the values until
    /// Update fires the receivers and copies the values back.
    /// </summary>
    public class SPList
    {
        /// <summary>What the content database holds of one list; shared by every SPList over it.</summary>
        internal class ListData
        {
            public Guid ID = Guid.NewGuid();
            public string Title;
            public SPFieldCollection Fields = new SPFieldCollection();
            public SPContentTypeCollection ContentTypes = new SPContentTypeCollection();
            public SPEventReceiverDefinitionCollection EventReceivers = new SPEventReceiverDefinitionCollection();
            public List<SPListItem.ItemData> Items = new List<SPListItem.ItemData>();
            public int LastId;
        }

        internal readonly ListData Data;

        internal SPList(SPWeb web, ListData data)
        {
            ParentWeb = web;
            Data = data;
        }

        public SPWeb ParentWeb { get; private set; }
        public Guid ID { get { return Data.ID; } }
        public string Title { get { return Data.Title; } }
        public SPFieldCollection Fields { get { return Data.Fields; } }
        public SPContentTypeCollection ContentTypes { get { return Data.ContentTypes; } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return Data.EventReceivers; } }
        public SPListItemCollection Items { get { return new SPListItemCollection(this); } }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly List<SPList.ListData> lists;

        internal SPListCollection(SPWeb web, List<SPList.ListData> lists)
        {
            this.web = web;
            this.lists = lists;
        }

        public SPList this[Guid id]
        {
            get
            {
                SPList.ListData data = lists.FirstOrDefault(l => l.ID == id);
                if (data == null) throw new SPException("List does not exist: " + id);
                return new SPList(web, data);
            }
        }

        public SPList this[string title]
        {
            // A title with no list makes First throw InvalidOperationException, unlike SharePoint,
            // which throws ArgumentException.
            get { return this[lists.First(l => l.Title == title).ID]; }
        }

        public Guid Add(string title)
        {
            SPList.ListData data = new SPList.ListData { Title = title };
            lists.Add(data);
            return data.ID;
        }

        public IEnumerator GetEnumerator() { return lists.Select(l => new SPList(web, l)).GetEnumerator(); }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        internal SPListItemCollection(SPList list) { this.list = list; }

        public int Count { get { return list.Data.Items.Count; } }

        public SPListItem this[Guid uniqueId]
        {
            get { return new SPListItem(list, list.Data.Items.First(i => i.UniqueId == uniqueId)); }
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem.ItemData data = list.Data.Items.FirstOrDefault(i => i.ID == id);
            if (data == null) throw new ArgumentException("Item does not exist: " + id);
            return new SPListItem(list, data);
        }

        /// <summary>A new item; it is stored by its first Update.</summary>
        public SPListItem Add() { return new SPListItem(list, new SPListItem.ItemData()); }

        public IEnumerator GetEnumerator() { return list.Data.Items.Select(i => new SPListItem(list, i)).GetEnumerator(); }
    }

    public class SPListItem
    {
        internal class ItemData
        {
            public int ID;
            public Guid UniqueId = Guid.NewGuid();
            public Dictionary<string, object> Values = new Dictionary<string, object>();
            public bool UniqueRoles;
            public SPRoleAssignmentCollection Roles = new SPRoleAssignmentCollection();
        }

        private readonly ItemData data;
        // This object's copy of the values; Update stores it.
        private readonly Dictionary<string, object> values;

        internal SPListItem(SPList list, ItemData data)
        {
            ParentList = list;
            this.data = data;
            values = new Dictionary<string, object>(data.Values);
        }

        public SPList ParentList { get; private set; }
        public SPWeb Web { get { return ParentList.ParentWeb; } }
        public int ID { get { return data.ID; } }
        public Guid UniqueId { get { return data.UniqueId; } }

        /// <summary>A value by the field's internal name (or ContentTypeId).</summary>
        public object this[string internalName]
        {
            get { object value; return values.TryGetValue(internalName, out value) ? value : null; }
            set { values[internalName] = value; }
        }

        public object this[Guid fieldId]
        {
            get { return this[ParentList.Fields[fieldId].InternalName]; }
            set { this[ParentList.Fields[fieldId].InternalName] = value; }
        }

        /// <summary>The item's content type: the one named by ContentTypeId, else the list's first.</summary>
        public SPContentType ContentType
        {
            get
            {
                string id = this["ContentTypeId"] as string;
                return ParentList.ContentTypes.Cast<SPContentType>().FirstOrDefault(c => c.Id.ToString() == id)
                    ?? ParentList.ContentTypes.Cast<SPContentType>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Stores the item. A new item fires ItemAdding, is stored, then fires ItemAdded; a stored
        /// item fires ItemUpdating. A cancelled event throws with the receiver's message.
        /// </summary>
        public void Update()
        {
            bool isNew = !ParentList.Data.Items.Contains(data);
            FireBefore(isNew ? SPEventReceiverType.ItemAdding : SPEventReceiverType.ItemUpdating);
            data.Values = new Dictionary<string, object>(values);
            if (isNew)
            {
                data.ID = ++ParentList.Data.LastId;
                ParentList.Data.Items.Add(data);
                // ItemAdded runs synchronously, before Update returns, while SharePoint runs
                // after-events asynchronously unless the receiver is registered as synchronous. An
                // update of a stored item fires no ItemUpdated at all, unlike SharePoint.
                foreach (SPItemEventReceiver receiver in Receivers(SPEventReceiverType.ItemAdded))
                    receiver.ItemAdded(NewProperties());
            }
        }

        private void FireBefore(SPEventReceiverType type)
        {
            foreach (SPItemEventReceiver receiver in Receivers(type))
            {
                SPItemEventProperties properties = NewProperties();
                foreach (KeyValuePair<string, object> value in values)
                    properties.AfterProperties[value.Key] = value.Value;
                SPContentType contentType = ContentType;
                properties.AfterProperties["ContentType"] = contentType == null ? null : contentType.Name;
                if (type == SPEventReceiverType.ItemAdding) receiver.ItemAdding(properties);
                else receiver.ItemUpdating(properties);
                // Only Cancel is read, so a receiver that sets Status to a cancelling value but
                // leaves Cancel false is not stopped, unlike SharePoint.
                if (properties.Cancel) throw new SPException(properties.ErrorMessage);
                foreach (KeyValuePair<string, object> value in properties.AfterProperties)
                    if (value.Key != "ContentType") values[value.Key] = value.Value;
            }
        }

        private SPItemEventProperties NewProperties()
        {
            return new SPItemEventProperties(this, Web.CurrentUser.UserToken);
        }

        private IEnumerable<SPItemEventReceiver> Receivers(SPEventReceiverType type)
        {
            if (!SPEventReceiverBase.EventFiringEnabled) return new SPItemEventReceiver[0];
            return ParentList.EventReceivers.Where(r => r.Type == type)
                .Select(r => (SPItemEventReceiver)Activator.CreateInstance(Type.GetType(r.Class + ", " + r.Assembly, true)))
                .ToList();
        }

        public bool HasUniqueRoleAssignments { get { return data.UniqueRoles; } }
        public SPRoleAssignmentCollection RoleAssignments { get { return data.Roles; } }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            // The stand-in models no rights on the list, so there is nothing to inherit or copy.
            data.UniqueRoles = true;
        }

        public void ResetRoleInheritance()
        {
            data.UniqueRoles = false;
            data.Roles.Clear();
        }
    }

    public struct SPContentTypeId
    {
        private readonly string id;
        public SPContentTypeId(string id) { this.id = id; }
        public bool IsChildOf(SPContentTypeId id) { return this.id.StartsWith(id.id, StringComparison.OrdinalIgnoreCase); }
        public override string ToString() { return id; }
    }

    public class SPContentType
    {
        public SPContentType(SPContentTypeId id, string name)
        {
            Id = id;
            Name = name;
            Fields = new SPFieldCollection();
        }

        public SPContentTypeId Id { get; internal set; }
        public string Name { get; private set; }
        public SPFieldCollection Fields { get; private set; }
    }

    public class SPContentTypeCollection : IEnumerable
    {
        private readonly List<SPContentType> contentTypes = new List<SPContentType>();

        /// <summary>Binds a content type to the list under a child id, as SharePoint does.</summary>
        public SPContentType Add(SPContentType contentType)
        {
            // The given object is changed and stored, so the site content type passed in takes the
            // list's child id too, unlike SharePoint, which adds a separate list content type and
            // leaves the original's id as it was.
            contentType.Id = new SPContentTypeId(contentType.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant());
            contentTypes.Add(contentType);
            return contentType;
        }

        public IEnumerator GetEnumerator() { return contentTypes.GetEnumerator(); }
    }

    public enum SPRoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }

    public class SPRoleDefinition
    {
        public string Name { get; internal set; }
        public SPRoleType Type { get; internal set; }
    }

    public class SPRoleDefinitionCollection
    {
        private readonly List<SPRoleDefinition> definitions = new List<SPRoleDefinition>
        {
            new SPRoleDefinition { Name = "Full Control", Type = SPRoleType.Administrator },
            new SPRoleDefinition { Name = "Contribute", Type = SPRoleType.Contributor },
            new SPRoleDefinition { Name = "Read", Type = SPRoleType.Reader },
        };

        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            return definitions.First(d => d.Type == roleType);
        }
    }

    public class SPRoleDefinitionBindingCollection : List<SPRoleDefinition>
    {
        public new void Add(SPRoleDefinition roleDefinition) { base.Add(roleDefinition); }
        public void RemoveAll() { Clear(); }
    }

    public class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal)
        {
            if (principal == null) throw new ArgumentNullException("principal");
            Member = principal;
            RoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
        }

        public SPPrincipal Member { get; private set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }
        public void Update() { }
    }

    public class SPRoleAssignmentCollection : List<SPRoleAssignment>
    {
    }
}
