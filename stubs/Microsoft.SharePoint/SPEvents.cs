// Stand-in for SharePoint 2010's object model: event receivers and feature receivers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Receivers are registered by assembly and class name and get an SPItemEventProperties whose
    /// AfterProperties they may change, while event firing is switched off per thread through the
    /// base class.
    /// </summary>
    public enum SPEventReceiverType { ItemAdding = 1, ItemUpdating = 2, ItemAdded = 10001, ItemUpdated = 10002 }

    public enum SPEventReceiverStatus { Continue, CancelNoError, CancelWithError, CancelWithRedirectUrl }

    public class SPEventReceiverDefinition
    {
        public SPEventReceiverType Type { get; internal set; }
        public string Assembly { get; internal set; }
        public string Class { get; internal set; }
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable<SPEventReceiverDefinition>
    {
        private readonly List<SPEventReceiverDefinition> definitions = new List<SPEventReceiverDefinition>();

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            definitions.Add(new SPEventReceiverDefinition { Type = receiverType, Assembly = assembly, Class = className });
        }

        public IEnumerator<SPEventReceiverDefinition> GetEnumerator() { return definitions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPEventReceiverBase
    {
        [ThreadStatic]
        private static bool firingDisabled;
        internal static bool EventFiringEnabled { get { return !firingDisabled; } }

        protected void DisableEventFiring() { firingDisabled = true; }
        protected void EnableEventFiring() { firingDisabled = false; }
    }

    /// <summary>
    /// Only the adding, added and updating handlers exist, unlike SharePoint, whose item receiver
    /// also has ItemUpdated and the deleting and deleted handlers.
    /// </summary>
    public class SPItemEventReceiver : SPEventReceiverBase
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
    }

    public class SPListEventReceiver : SPEventReceiverBase
    {
    }

    /// <summary>The values of an item's event, by internal field name.</summary>
    public class SPItemEventDataCollection : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get { object value; return values.TryGetValue(key, out value) ? value : null; }
            set { values[key] = value; }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return new List<KeyValuePair<string, object>>(values).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPItemEventProperties
    {
        private readonly SPListItem item;
        private readonly SPUserToken userToken;

        internal SPItemEventProperties(SPListItem item, SPUserToken userToken)
        {
            this.item = item;
            this.userToken = userToken;
            AfterProperties = new SPItemEventDataCollection();
        }

        public Guid ListId { get { return item.ParentList.ID; } }
        public SPListItem ListItem { get { return item.ID == 0 ? null : item; } }
        public SPItemEventDataCollection AfterProperties { get; private set; }
        public SPEventReceiverStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public bool Cancel { get; set; }

        /// <summary>The web, opened as the user who raised the event.</summary>
        public SPWeb OpenWeb()
        {
            return new SPSite(item.Web.Site.ID, userToken).OpenWeb(item.Web.ID);
        }
    }

    public class SPFeature
    {
        /// <summary>The site the feature is activated on.</summary>
        public object Parent { get; set; }
    }

    public class SPFeatureDefinition
    {
        /// <summary>The feature's folder name.</summary>
        public string DisplayName { get; set; }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
        public SPFeatureDefinition Definition { get; set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }
}
