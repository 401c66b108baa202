/*
 * Provides a SOAP client that posts a set of named result values for one SFC. The caller fills a
 * miPostICResultExRequest with site, resource, SFC, operation and revision, user, activity,
 * control-system and channel IDs, a data-collection group with its revision, and an array of
 * parametric data items. The caller then wraps it in mipostICResultEx and passes that to the
 * client method. The method sends the wrapper as the single element of a literal, bare SOAP body
 * and returns the reply wrapper, whose return element holds a code and a message. All types share
 * one namespace constant, and child elements are unqualified.
 */
namespace GalraRio.PostICResultExService {
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="MiPostICResultExServiceServiceSoapBinding", Namespace=MiPostICResultExServiceService.Ns)]
    public partial class MiPostICResultExServiceService : SoapHttpClientProtocol {

        /// <summary>
        /// The same constant names the namespace of the request and reply elements on the client
        /// method and of every XmlType below. These must stay equal for the service to match its
        /// elements.
        /// </summary>
        internal const string Ns = "http://atlmeswebservice/MiPostICResultExServiceService";

        /// <remarks/>
        [SoapDocumentMethodAttribute("", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("mipostICResultExResponse", Namespace=Ns)]
        public mipostICResultExResponse mipostICResultEx([XmlElementAttribute("mipostICResultEx", Namespace=Ns)] mipostICResultEx mipostICResultEx1) {
            // Invoke finds this method's SOAP metadata by the name given and serializes the single
            // argument as the body element mipostICResultEx. It then blocks until the HTTP reply
            // arrives. A SOAP fault is raised as an exception and is not returned.
            object[] results = this.Invoke("mipostICResultEx", new object[] { mipostICResultEx1 });
            // With the bare style the reply body holds one element, so the first result is the
            // deserialized reply wrapper.
            return ((mipostICResultExResponse)(results[0]));
        }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiPostICResultExServiceService.Ns)]
    public enum ParameterDataType {
        /// <remarks/>
        TEXT,
        /// <remarks/>
        BOOLEAN,
        /// <remarks/>
        NUMBER,
        /// <remarks/>
        FORMULA,
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiPostICResultExServiceService.Ns)]
    public partial class mipostICResultEx {
        /// <summary>
        /// A null request leaves the wrapper element empty, because XmlSerializer omits null
        /// elements.
        /// </summary>
        private miPostICResultExRequest miPostICResultExRequestField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public miPostICResultExRequest MiPostICResultExRequest { get { return this.miPostICResultExRequestField; } set { this.miPostICResultExRequestField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiPostICResultExServiceService.Ns)]
    public partial class miPostICResultExRequest {
        private string siteField;
        private string resourceField;
        private string sfcField;
        private string operationField;
        private string operationRevisionField;
        /// <summary>
        /// All identifying fields are plain strings, and any left null are omitted from the
        /// message.
        /// </summary>
        private string userField;
        private string activityIDField;
        private string controlSystemIDField;
        private string channelIDField;
        private string dcGroupField;
        private string dcGroupRevisionField;
        /// <summary>
        /// The XmlElement attribute on the array flattens it, so each data item becomes its own
        /// parametricDataArray element directly inside the request. Three items give three sibling
        /// elements, and a null or empty array gives none.
        /// </summary>
        private machineIntegrationParametricData[] parametricDataArrayField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string site { get { return this.siteField; } set { this.siteField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string resource { get { return this.resourceField; } set { this.resourceField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string sfc { get { return this.sfcField; } set { this.sfcField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string operation { get { return this.operationField; } set { this.operationField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string operationRevision { get { return this.operationRevisionField; } set { this.operationRevisionField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string user { get { return this.userField; } set { this.userField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string activityID { get { return this.activityIDField; } set { this.activityIDField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string controlSystemID { get { return this.controlSystemIDField; } set { this.controlSystemIDField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string channelID { get { return this.channelIDField; } set { this.channelIDField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string dcGroup { get { return this.dcGroupField; } set { this.dcGroupField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string dcGroupRevision { get { return this.dcGroupRevisionField; } set { this.dcGroupRevisionField = value; } }
        /// <remarks/>
        [XmlElementAttribute("parametricDataArray", Form=XmlSchemaForm.Unqualified)]
        public machineIntegrationParametricData[] parametricDataArray { get { return this.parametricDataArrayField; } set { this.parametricDataArrayField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiPostICResultExServiceService.Ns)]
    public partial class machineIntegrationParametricData {
        private string nameField;
        /// <summary>
        /// value is always text, whatever dataType says, so numbers and booleans must be formatted
        /// into a string before sending.
        /// </summary>
        private string valueField;
        /// <summary>
        /// The enum is written by member name: TEXT, BOOLEAN, NUMBER or FORMULA. Being a value type
        /// it is always sent, and an item whose type was never set goes out as TEXT, the first
        /// member.
        /// </summary>
        private ParameterDataType dataTypeField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string name { get { return this.nameField; } set { this.nameField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string value { get { return this.valueField; } set { this.valueField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public ParameterDataType dataType { get { return this.dataTypeField; } set { this.dataTypeField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiPostICResultExServiceService.Ns)]
    public partial class mipostICResultExResponse {
        /// <summary>
        /// The reply element is called return, so the property uses the @ prefix.
        /// </summary>
        private miPostICResultExResponse returnField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public miPostICResultExResponse @return { get { return this.returnField; } set { this.returnField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiPostICResultExServiceService.Ns)]
    public partial class miPostICResultExResponse {
        /// <summary>
        /// code is a value type, so a reply without it reads as 0. message is null when absent.
        /// </summary>
        private int codeField;
        private string messageField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public int code { get { return this.codeField; } set { this.codeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string message { get { return this.messageField; } set { this.messageField = value; } }
    }
}
