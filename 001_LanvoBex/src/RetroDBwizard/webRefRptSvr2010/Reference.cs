/*
 * Declares a SOAP client for the Reporting Services 2010 web service and the XML-serialized types
 * its calls send and receive. Each method packs its arguments, in declared order, into an object
 * array for SoapHttpClientProtocol.Invoke. Invoke builds a wrapped, literal document request in
 * the Ns namespace and returns the results, which the method casts by position. Every type carries
 * the same XML namespace, so the serializer matches the element names in the service's messages.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace RetroDBwizard.webRefRptSvr2010
{
    /// <summary>
    /// Client proxy of the Reporting Services 2010 SOAP endpoint (ReportService2010.asmx), with
    /// the operations and types the report publisher uses.
    /// </summary>
    [WebServiceBinding(Name = "ReportingService2010Soap", Namespace = ReportingService2010.Ns)]
    public class ReportingService2010 : SoapHttpClientProtocol
    {
        /// <summary>
        /// Shared by the binding, every SoapDocumentMethod action, request and response namespace,
        /// and each XmlType, so changing it changes all of them together.
        /// </summary>
        public const string Ns = "http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer";

        /// <summary>
        /// The SOAP action is Ns plus the operation name, and XmlArray("Items") maps the array
        /// wrapped in the Items response element onto CatalogItem[].
        /// </summary>
        [SoapDocumentMethod(Ns + "/FindItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Items")]
        public CatalogItem[] FindItems(string Folder, BooleanOperatorEnum BooleanOperator, Property[] SearchOptions, SearchCondition[] SearchConditions)
        {
            // Invoke returns the output values in order, and index 0 holds the operation's return
            // value.
            return (CatalogItem[])Invoke("FindItems", new object[] { Folder, BooleanOperator, SearchOptions, SearchConditions })[0];
        }

        [SoapDocumentMethod(Ns + "/CreateFolder", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateFolder(string Folder, string Parent, Property[] Properties)
        {
            return (CatalogItem)Invoke("CreateFolder", new object[] { Folder, Parent, Properties })[0];
        }

        [SoapDocumentMethod(Ns + "/CreateDataSource", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateDataSource(string DataSource, string Parent, bool Overwrite, DataSourceDefinition Definition, Property[] Properties)
        {
            // The array must follow the parameter order, because Invoke matches the values against
            // this method's parameters by position.
            return (CatalogItem)Invoke("CreateDataSource", new object[] { DataSource, Parent, Overwrite, Definition, Properties })[0];
        }

        [SoapDocumentMethod(Ns + "/CreateCatalogItem", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateCatalogItem(string ItemType, string Name, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties, out Warning[] Warnings)
        {
            // Definition goes out as base64 text, as the XmlElement DataType on its parameter
            // declares.
            object[] results = Invoke("CreateCatalogItem", new object[] { ItemType, Name, Parent, Overwrite, Definition, Properties });
            // Out parameters follow the return value in the results array, so Warnings is at index
            // 1 and the returned item at index 0.
            Warnings = (Warning[])results[1];
            return (CatalogItem)results[0];
        }

        [SoapDocumentMethod(Ns + "/GetItemDataSources", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("DataSources")]
        public DataSource[] GetItemDataSources(string ItemPath)
        {
            return (DataSource[])Invoke("GetItemDataSources", new object[] { ItemPath })[0];
        }

        [SoapDocumentMethod(Ns + "/SetItemDataSources", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetItemDataSources(string ItemPath, DataSource[] DataSources)
        {
            // No result is read; a SOAP fault from the server surfaces as an exception thrown by
            // Invoke.
            Invoke("SetItemDataSources", new object[] { ItemPath, DataSources });
        }

        [SoapDocumentMethod(Ns + "/GetItemReferences", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("ItemReferences")]
        public ItemReferenceData[] GetItemReferences(string ItemPath, string ReferenceItemType)
        {
            return (ItemReferenceData[])Invoke("GetItemReferences", new object[] { ItemPath, ReferenceItemType })[0];
        }

        [SoapDocumentMethod(Ns + "/SetItemReferences", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetItemReferences(string ItemPath, ItemReference[] ItemReferences)
        {
            Invoke("SetItemReferences", new object[] { ItemPath, ItemReferences });
        }

        [SoapDocumentMethod(Ns + "/DeleteItem", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteItem(string ItemPath)
        {
            Invoke("DeleteItem", new object[] { ItemPath });
        }
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class Property
    {
        public string Name;
        public string Value;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class Warning
    {
        public string Message;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public enum ConditionEnum { Contains }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public enum BooleanOperatorEnum { And }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public enum CredentialRetrievalEnum { Store }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class SearchCondition
    {
        /// <summary>
        /// XmlSerializer writes Condition only when ConditionSpecified is true; while it is false
        /// the element is left out, even though Contains is the enum's only value.
        /// </summary>
        public ConditionEnum Condition;
        [XmlIgnore]
        public bool ConditionSpecified;
        /// <summary>
        /// Each string is serialized as a Value element inside the Values element.
        /// </summary>
        [XmlArrayItem("Value")]
        public string[] Values;
        public string Name;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class CatalogItem
    {
    }

    /// <summary>
    /// XmlInclude lets the serializer read and write both derived types wherever this base type is
    /// declared.
    /// </summary>
    [XmlType(Namespace = ReportingService2010.Ns)]
    [XmlInclude(typeof(DataSourceDefinition))]
    [XmlInclude(typeof(DataSourceReference))]
    public class DataSourceDefinitionOrReference
    {
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class DataSourceDefinition : DataSourceDefinitionOrReference
    {
        public string Extension;
        public string ConnectString;
        /// <summary>
        /// There is no Specified companion, so this member is always serialized, and Store is its
        /// only value.
        /// </summary>
        public CredentialRetrievalEnum CredentialRetrieval;
        public bool WindowsCredentials;
        public bool ImpersonateUser;
        /// <summary>
        /// ImpersonateUser and Enabled are written only when their Specified flags are set to true.
        /// </summary>
        [XmlIgnore]
        public bool ImpersonateUserSpecified;
        public string UserName;
        public string Password;
        public bool Enabled;
        [XmlIgnore]
        public bool EnabledSpecified;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class DataSourceReference : DataSourceDefinitionOrReference
    {
        public string Reference;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class DataSource
    {
        /// <summary>
        /// The element name chooses the concrete type both ways: a DataSourceDefinition element
        /// maps to that class and a DataSourceReference element to the other.
        /// </summary>
        [XmlElement("DataSourceDefinition", typeof(DataSourceDefinition))]
        [XmlElement("DataSourceReference", typeof(DataSourceReference))]
        public DataSourceDefinitionOrReference Item;
        /// <summary>
        /// Name is sent as an XML attribute of DataSource, not as a child element.
        /// </summary>
        [XmlAttribute]
        public string Name;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class ItemReferenceData
    {
        public string Name;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class ItemReference
    {
        public string Name;
        public string Reference;
    }
}
