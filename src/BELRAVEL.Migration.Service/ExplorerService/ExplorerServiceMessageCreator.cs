/*
 * Builds and parses the XML messages exchanged with the explorer service about workspace folders.
 * createGetSubFoldersMessage and createRenameFolderMessage fill in the message classes below and
 * turn them into text with XmlSerializer, while parseFolders turns a reply into a Folders object.
 * The classes map one to one onto XML elements and attributes: attribute properties become
 * attributes, element arrays become repeated child elements, and a null property is left out.
 * Inside this namespace the names String and Attribute refer to the message classes here, not to
 * the System types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace BELRAVEL.Migration.Service.ExplorerService
{
    public class ExplorerServiceMessageCreator
    {
        public ExplorerServiceMessageCreator()
        { }

        /// <summary>
        /// create xml file to get sub folders of a folder in workspace
        /// </summary>
        /// <param name="oid"> folder object id like z$1$/Equipment by Type </param>
        /// <returns> file content of xml file </returns>
        public static string createGetSubFoldersMessage(string oid)
        {
            // Sets Depth to "2" and leaves AllFolders null, so the element carries only the
            // FolderOID and Depth attributes in the message namespace. Because StringWriter
            // reports UTF-16, the XML declaration names utf-16 as the encoding.
            GetSubFolders subFolder = new GetSubFolders();
            subFolder.Depth = "2";
            subFolder.FolderOID = oid;
            XmlSerializer ser = new XmlSerializer(typeof(GetSubFolders));
            // The message is returned as a string built in memory.
            StringWriter strWriter = new StringWriter();
            ser.Serialize(strWriter, subFolder);
            string buffer = strWriter.GetStringBuilder().ToString();
            return buffer;
        }

        /// <summary>
        /// create xml file to rename folder name in workspace
        /// </summary>
        /// <param name="oid"> folder object id like z$1$/Equipment by Type </param>
        /// <param name="newName"> folder new name like Equipment by Name </param>
        /// <returns> file content of xml file </returns>
        public static string createRenameFolderMessage(string oid, string newName)
        {
            // Builds the request from the inside out: the value, its attribute, the case that
            // holds it, then the root with the target OID.
            Attributes atts = new Attributes();

            Case caseName = new Case();

            Attribute gtsFolderName = new Attribute();
            // String here is the message class defined below. Its Data attribute carries the new
            // name, and IsSet "1" marks the value as set.
            String StringValue = new String();
            StringValue.Data = newName;
            StringValue.IsSet = "1";
            gtsFolderName.Item = StringValue;
            gtsFolderName.Name = "DisplayName";
            gtsFolderName.DataType = "String";
            gtsFolderName.Multiplicity = "1";
            // Each array holds one element, since the serializer writes arrays as repeated child
            // elements.
            Attribute[] attributes = { gtsFolderName };
            caseName.Attribute = attributes;
            caseName.Name = "Design";
            caseName.Local = "False";
            Case[] cases = { caseName };
            // The result has the shape Attributes(OID, ClassView="") > Case(Name="Design",
            // Local="False") > Attribute(Name="DisplayName", DataType="String", Multiplicity="1")
            // > String(Data=newName, IsSet="1").
            atts.Case = cases;
            atts.OID = oid;
            // An empty string, unlike null, is still written, so ClassView appears as an empty
            // attribute.
            atts.ClassView = "";

            XmlSerializer ser = new XmlSerializer(typeof(Attributes));

            StringWriter strWriter = new StringWriter();
            ser.Serialize(strWriter, atts);
            string buffer = strWriter.GetStringBuilder().ToString();
            return (buffer);
        }

        /// <summary>
        /// Returns null for null or empty input; otherwise it trims the text and deserializes it.
        /// The root must be an unqualified Folders element holding Folder children. Malformed XML
        /// or a different root makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static Folders parseFolders(string inputxml)
        {
            if (string.IsNullOrEmpty(inputxml)) { return null; }
            // Trimming removes leading whitespace, which would otherwise fail an XML declaration
            // that must begin the document.
            string xmlMessage = inputxml.Trim();

            using (XmlReader reader = XmlReader.Create(new StringReader(xmlMessage)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Folders));
                // The cast holds whenever deserialization succeeds, because the serializer was
                // built for Folders.
                Folders result = (Folders)serializer.Deserialize(reader);

                return result;
            }
        }
    }

    /// <summary>
    /// Reply model read by parseFolders. It has no namespace, so incoming elements must not be
    /// namespace-qualified.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("Folders")]
    public class Folders
    {
        /// <summary>
        /// Each Folder child of the root becomes one list entry, in document order, with no wrapper
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Folder")]
        public List<Folder> RootFolders { get; set; }
    }

    /// <summary>
    /// One folder from the reply, read from the OID, Name and Level attributes; Level stays a
    /// string and is not parsed as a number.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("Folder")]
    public class Folder
    {
        /// <summary>
        /// Attribute names match case-sensitively, so an attribute spelled oid would leave OID
        /// null.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("OID")]
        public string OID { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("Level")]
        public string Level { get; set; }
    }

    #region define xml node structure to be generated
    #region define xml node structure for getting sub folders
    /// <summary>
    /// Request built by createGetSubFoldersMessage; it serializes as a GetSubFolders element whose
    /// three properties are attributes.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd")]
    [System.Xml.Serialization.XmlRoot(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd", IsNullable = false)]
    public class GetSubFolders
    {

        /// <summary>
        /// Null backing fields, here and in the classes below, leave their attributes out of the
        /// serialized XML.
        /// </summary>
        private string folderOIDField;

        /// <summary>
        /// Depth is sent as text; createGetSubFoldersMessage sets it to "2".
        /// </summary>
        private string depthField;

        /// <summary>
        /// createGetSubFoldersMessage never sets this, so the attribute is absent from its output.
        /// </summary>
        private string allFoldersField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FolderOID
        {
            get
            {
                return this.folderOIDField;
            }
            set
            {
                this.folderOIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Depth
        {
            get
            {
                return this.depthField;
            }
            set
            {
                this.depthField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AllFolders
        {
            get
            {
                return this.allFoldersField;
            }
            set
            {
                this.allFoldersField = value;
            }
        }
    }
    #endregion
    #region define xml node structure for rename folder
    /// <summary>
    /// Root of the rename request: OID names the target object, and the Case array holds the values
    /// to write.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd")]
    [System.Xml.Serialization.XmlRoot(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd", IsNullable = false)]
    public class Attributes
    {

        /// <summary>
        /// Serialized as a CaseOrder element wrapping one CaseId child per string.
        /// createRenameFolderMessage leaves it null, so the element is omitted.
        /// </summary>
        private string[] caseOrderField;

        /// <summary>
        /// Written as repeated Case children directly under Attributes, with no wrapper element.
        /// </summary>
        private Case[] caseField;

        /// <summary>
        /// The remaining string fields map to optional attributes of the same names;
        /// createRenameFolderMessage sets only OID and ClassView among them.
        /// </summary>
        private string allCasesField;

        private string oIDField;

        private string allAttributesField;

        private string includeAssociationsField;

        private string includeSystemField;

        private string includeDeprecatedField;

        private string forceAttributeViewField;

        private string unitSetField;

        private string classViewField;

        private string caseNameField;

        private string specificAttributesField;

        /// <summary>
        /// MultipleOIDs, like the other optional flags here, is free text that goes out as set,
        /// with no checks.
        /// </summary>
        private string multipleOIDsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("CaseId", IsNullable = false)]
        public string[] CaseOrder
        {
            get
            {
                return this.caseOrderField;
            }
            set
            {
                this.caseOrderField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Case")]
        public Case[] Case
        {
            get
            {
                return this.caseField;
            }
            set
            {
                this.caseField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AllCases
        {
            get
            {
                return this.allCasesField;
            }
            set
            {
                this.allCasesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OID
        {
            get
            {
                return this.oIDField;
            }
            set
            {
                this.oIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AllAttributes
        {
            get
            {
                return this.allAttributesField;
            }
            set
            {
                this.allAttributesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IncludeAssociations
        {
            get
            {
                return this.includeAssociationsField;
            }
            set
            {
                this.includeAssociationsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IncludeSystem
        {
            get
            {
                return this.includeSystemField;
            }
            set
            {
                this.includeSystemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IncludeDeprecated
        {
            get
            {
                return this.includeDeprecatedField;
            }
            set
            {
                this.includeDeprecatedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ForceAttributeView
        {
            get
            {
                return this.forceAttributeViewField;
            }
            set
            {
                this.forceAttributeViewField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UnitSet
        {
            get
            {
                return this.unitSetField;
            }
            set
            {
                this.unitSetField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ClassView
        {
            get
            {
                return this.classViewField;
            }
            set
            {
                this.classViewField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CaseName
        {
            get
            {
                return this.caseNameField;
            }
            set
            {
                this.caseNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SpecificAttributes
        {
            get
            {
                return this.specificAttributesField;
            }
            set
            {
                this.specificAttributesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MultipleOIDs
        {
            get
            {
                return this.multipleOIDsField;
            }
            set
            {
                this.multipleOIDsField = value;
            }
        }
    }

    /// <remarks/>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd")]
    [System.Xml.Serialization.XmlRoot(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd", IsNullable = false)]
    public class Case
    {

        /// <summary>
        /// Written as repeated Attribute children of the Case element; createRenameFolderMessage
        /// supplies exactly one.
        /// </summary>
        private Attribute[] attributeField;

        /// <summary>
        /// Name and Local are written as attributes; the rename message uses "Design" and "False".
        /// </summary>
        private string nameField;

        private string localField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Attribute")]
        public Attribute[] Attribute
        {
            get
            {
                return this.attributeField;
            }
            set
            {
                this.attributeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Local
        {
            get
            {
                return this.localField;
            }
            set
            {
                this.localField = value;
            }
        }
    }

    /// <remarks/>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd")]
    [System.Xml.Serialization.XmlRoot(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd", IsNullable = false)]
    public class Attribute
    {

        /// <summary>
        /// Serialized as a child element named String and must hold an instance of the String class
        /// below. XmlSerializer throws when writing any other type.
        /// </summary>
        private object itemField;

        /// <summary>
        /// Name of the attribute being written; the rename message sets DisplayName.
        /// </summary>
        private string nameField;

        /// <summary>
        /// DataType and Multiplicity are plain attribute text; the rename message writes "String"
        /// and "1".
        /// </summary>
        private string dataTypeField;

        private string multiplicityField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("String", typeof(String))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DataType
        {
            get
            {
                return this.dataTypeField;
            }
            set
            {
                this.dataTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Multiplicity
        {
            get
            {
                return this.multiplicityField;
            }
            set
            {
                this.multiplicityField = value;
            }
        }
    }

    /// <remarks/>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd")]
    [System.Xml.Serialization.XmlRoot(Namespace = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd", IsNullable = false)]
    public class String
    {

        /// <summary>
        /// Data holds the value text itself, written as an attribute rather than as element
        /// content.
        /// </summary>
        private string dataField;

        /// <summary>
        /// Index, Prefix, Postfix and Substitution are left null by the rename message and so are
        /// omitted.
        /// </summary>
        private string indexField;

        /// <summary>
        /// IsSet is text, not a bool; the rename message writes "1".
        /// </summary>
        private string isSetField;

        private string prefixField;

        private string postfixField;

        private string substitutionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Data
        {
            get
            {
                return this.dataField;
            }
            set
            {
                this.dataField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Index
        {
            get
            {
                return this.indexField;
            }
            set
            {
                this.indexField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IsSet
        {
            get
            {
                return this.isSetField;
            }
            set
            {
                this.isSetField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Prefix
        {
            get
            {
                return this.prefixField;
            }
            set
            {
                this.prefixField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Postfix
        {
            get
            {
                return this.postfixField;
            }
            set
            {
                this.postfixField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Substitution
        {
            get
            {
                return this.substitutionField;
            }
            set
            {
                this.substitutionField = value;
            }
        }
    }
    #endregion
    #endregion
}
