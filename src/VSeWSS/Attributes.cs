using System;

namespace VSeWSS {
    /// <summary>
    /// Specifies the ID of the SharePoint list that should be represented
    /// by a mapped entity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class TargetListAttribute : System.Attribute {
        /// <summary>
        /// This constructor takes the ID of the SharePoint list that should be represented
        /// by a mapped entity.
        /// </summary>
        /// <param name="id">A string containing the ID of the SharePoint list that should be
        /// represented by a mapped entity.</param>
        public TargetListAttribute(string id) {
            // The id is stored exactly as passed; a null argument is kept as null, and the
            // String.Empty default applies only before the constructor body runs.
            m_id = id;
        }
        /// <summary>
        /// Read-only after construction; the attribute exposes no setter, so the target list is
        /// fixed at declaration.
        /// </summary>
        private string m_id = String.Empty;
        /// <summary>
        /// A string containing the ID of the SharePoint list that should be represented by
        /// a mapped entity.
        /// </summary>
        public string Id { get { return m_id; } }
    }
    /// <summary>
    /// Specifies the ID of the SharePoint content type that should be represented
    /// by a mapped entity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class TargetContentTypeAttribute : System.Attribute {
        /// <summary>
        /// This constructor takes the ID of the SharePoint content type that should be represented
        /// by a mapped entity.
        /// </summary>
        /// <param name="id">A string containing the ID of the SharePoint content type that should be
        /// represented by a mapped entity.</param>
        public TargetContentTypeAttribute(string id) {
            // The id is stored exactly as passed; a null argument is kept as null rather than
            // falling back to the String.Empty default.
            m_id = id;
        }
        /// <summary>
        /// Read-only after construction, matching TargetListAttribute, so both mapping attributes
        /// behave the same way.
        /// </summary>
        private string m_id = String.Empty;
        /// <summary>
        /// A string containing the ID of the SharePoint content type that should be represented by
        /// a mapped entity.
        /// </summary>
        public string Id { get { return m_id; } }
    }
}
