// Stand-in for SharePoint 2010's object model: fields, field types and multi-column values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// SPFieldCollection keeps fields in a plain list, and AddFieldAsXml builds a field from its
    /// schema, finding a custom type's class through the fldtypes_*.xml files below the setup
    /// folder; SPFieldMultiColumnValue turns ";#"-delimited text into sub-values and back.
    /// </summary>
    public class SPField
    {
        public SPField(SPFieldCollection fields, string fieldName)
        {
            InternalName = Title = fieldName;
            ShowInNewForm = ShowInEditForm = true;
        }

        public SPField(SPFieldCollection fields, string typeName, string displayName)
        {
            TypeAsString = typeName;
            InternalName = Title = displayName;
            ShowInNewForm = ShowInEditForm = true;
        }

        public Guid Id { get; internal set; }
        public string InternalName { get; internal set; }
        public string Title { get; set; }
        public string TypeAsString { get; internal set; }
        public bool Required { get; set; }
        public bool? ShowInNewForm { get; set; }
        public bool? ShowInEditForm { get; set; }

        public virtual string GetValidatedString(object value)
        {
            return value == null ? String.Empty : value.ToString();
        }

        /// <summary>The typed value of the field's stored text.</summary>
        public virtual object GetFieldValue(string value) { return value; }

        public virtual BaseFieldControl FieldRenderingControl
        {
            get { return new TextField { FieldName = InternalName }; }
        }
    }

    public class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }
        public SPFieldText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    public class SPFieldChoice : SPField
    {
        public SPFieldChoice(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }
        public SPFieldChoice(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    public class SPFieldMultiColumn : SPField
    {
        public SPFieldMultiColumn(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }
        public SPFieldMultiColumn(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public override object GetFieldValue(string value)
        {
            return String.IsNullOrEmpty(value) ? new SPFieldMultiColumnValue() : new SPFieldMultiColumnValue(value);
        }
    }

    public class SPFieldValidationException : ArgumentException
    {
        public SPFieldValidationException(string message) : base(message) { }
    }

    /// <summary>Sub-values stored as text in the form ";#a;#b;#".</summary>
    public class SPFieldMultiColumnValue
    {
        private const string Delimiter = ";#";
        private readonly List<string> values = new List<string>();

        public SPFieldMultiColumnValue() { }

        public SPFieldMultiColumnValue(string fieldValue)
        {
            if (fieldValue == null || !fieldValue.StartsWith(Delimiter) || !fieldValue.EndsWith(Delimiter))
                throw new ArgumentException("Not a multi-column value: " + fieldValue);
            if (fieldValue.Length > Delimiter.Length)
                values.AddRange(fieldValue.Substring(2, fieldValue.Length - 4).Split(new[] { Delimiter }, StringSplitOptions.None));
        }

        public int Count { get { return values.Count; } }
        public string this[int index] { get { return values[index]; } }
        public void Add(string value) { values.Add(value); }

        public override string ToString()
        {
            return values.Count == 0 ? String.Empty : Delimiter + String.Join(Delimiter, values) + Delimiter;
        }
    }

    public class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> fields = new List<SPField>();

        public SPField this[Guid id]
        {
            get
            {
                SPField field = fields.FirstOrDefault(f => f.Id == id);
                if (field == null) throw new ArgumentException("Field not found: " + id);
                return field;
            }
        }

        public SPField GetFieldByInternalName(string internalName)
        {
            SPField field = fields.FirstOrDefault(f => f.InternalName == internalName);
            if (field == null) throw new ArgumentException("Field not found: " + internalName);
            return field;
        }

        public string Add(SPField field)
        {
            fields.Add(field);
            return field.InternalName;
        }

        /// <summary>
        /// Creates a field from its schema. Text and Note are built in; other types are looked up
        /// in TEMPLATE/XML/fldtypes_*.xml and created through their (fields, typeName, displayName)
        /// constructor.
        /// </summary>
        public string AddFieldAsXml(string schemaXml)
        {
            XElement schema = XElement.Parse(schemaXml);
            string type = (string)schema.Attribute("Type");
            string displayName = (string)schema.Attribute("DisplayName");
            SPField field;
            if (type == "Text" || type == "Note")
            {
                field = new SPFieldText(this, type, displayName);
            }
            else
            {
                string className = FieldTypeClass(type);
                if (className == null) throw new SPException("Field type is not installed: " + type);
                field = (SPField)Activator.CreateInstance(Type.GetType(className, true), this, type, displayName);
            }
            field.TypeAsString = type;
            // The ID attribute is required here, since new Guid throws on a missing one, unlike
            // SharePoint, which generates an ID for a schema without one.
            field.Id = new Guid((string)schema.Attribute("ID"));
            // Name becomes the internal name when present, unlike SharePoint, whose AddFieldAsXml
            // with no options derives the internal name from DisplayName.
            field.InternalName = (string)schema.Attribute("Name") ?? displayName;
            field.Title = displayName;
            field.Required = (string)schema.Attribute("Required") == "TRUE";
            field.ShowInNewForm = (string)schema.Attribute("ShowInNewForm") != "FALSE";
            field.ShowInEditForm = (string)schema.Attribute("ShowInEditForm") != "FALSE";
            return Add(field);
        }

        private static string FieldTypeClass(string typeName)
        {
            string xmlFolder = SPUtility.GetGenericSetupPath("Template\\XML");
            foreach (string file in Directory.GetFiles(xmlFolder, "fldtypes_*.xml"))
            {
                foreach (XElement fieldType in XDocument.Load(file).Root.Elements("FieldType"))
                {
                    Func<string, string> value = name => fieldType.Elements("Field")
                        .Where(f => (string)f.Attribute("Name") == name).Select(f => f.Value).FirstOrDefault();
                    if (value("TypeName") == typeName) return value("FieldTypeClass");
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator() { return fields.GetEnumerator(); }
    }
}
