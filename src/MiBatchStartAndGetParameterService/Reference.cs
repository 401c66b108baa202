/*
 * Defines the XML shapes exchanged with a batch-start service over SOAP. The request wrapper holds
 * site, resource, operation and revision, a process lot and a list of SFC strings. The response
 * wrapper's return element carries a numeric code, a message and a process lot. Every type takes
 * its XML namespace from the constant on the client class. Every child element is unqualified, so
 * only the outer element carries that namespace.
 */
namespace GalraRio.MiBatchStartAndGetParameterService {
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="MiBatchStartAndGetParameterServiceServiceSoapBinding", Namespace=MiBatchStartAndGetParameterServiceService.Ns)]
    public partial class MiBatchStartAndGetParameterServiceService : SoapHttpClientProtocol {

        /// <summary>
        /// All XmlType attributes below read this constant, so editing it moves the request and
        /// response types to a new namespace together.
        /// </summary>
        internal const string Ns = "http://atlmeswebservice/MiBatchStartAndGetParameterServiceService";
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiBatchStartAndGetParameterServiceService.Ns)]
    public partial class miBatchStartAndGetParameter {
        /// <summary>
        /// XmlSerializer leaves out a null reference element, so a wrapper with no request is sent
        /// as an empty wrapper element.
        /// </summary>
        private batchStartAndGetParamRequest batchStartSfcRequestField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public batchStartAndGetParamRequest BatchStartSfcRequest { get { return this.batchStartSfcRequestField; } set { this.batchStartSfcRequestField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiBatchStartAndGetParameterServiceService.Ns)]
    public partial class batchStartAndGetParamRequest {
        /// <summary>
        /// The string fields are written as elements named after their properties. Any left null
        /// are left out of the request.
        /// </summary>
        private string operationField;
        private string operationRevisionField;
        private string resourceField;
        private string siteField;
        private string processLotField;
        /// <summary>
        /// XmlElement on an array flattens it: each SFC becomes its own sfcArray element with no
        /// enclosing element. Two SFCs give two sibling sfcArray elements, and an empty or null
        /// array sends none.
        /// </summary>
        private string[] sfcArrayField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string operation { get { return this.operationField; } set { this.operationField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string operationRevision { get { return this.operationRevisionField; } set { this.operationRevisionField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string resource { get { return this.resourceField; } set { this.resourceField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string site { get { return this.siteField; } set { this.siteField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string processLot { get { return this.processLotField; } set { this.processLotField = value; } }
        /// <remarks/>
        [XmlElementAttribute("sfcArray", Form=XmlSchemaForm.Unqualified)]
        public string[] sfcArray { get { return this.sfcArrayField; } set { this.sfcArrayField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiBatchStartAndGetParameterServiceService.Ns)]
    public partial class miBatchStartAndGetParameterResponse {
        private batchStartAndGetParamResponse returnField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public batchStartAndGetParamResponse @return { get { return this.returnField; } set { this.returnField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiBatchStartAndGetParameterServiceService.Ns)]
    public partial class batchStartAndGetParamResponse {
        /// <summary>
        /// int is a value type, so a reply with no code element leaves this at 0.
        /// </summary>
        private int codeField;
        private string messageField;
        /// <summary>
        /// processLot is returned in the reply as well as being sent in the request.
        /// </summary>
        private string processLotField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public int code { get { return this.codeField; } set { this.codeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string message { get { return this.messageField; } set { this.messageField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string processLot { get { return this.processLotField; } set { this.processLotField = value; } }
    }
}
