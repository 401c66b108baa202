/*
 * Client for starting SFCs. start sends one start element holding a site and an array of requests,
 * each naming an SFC, an operation and a resource. It returns one StartSfcResponse per SFC with
 * its item, router and step. The call uses document/literal with bare parameters, so the start
 * object is itself the request body element. The reply is read as a startResponse array whose
 * items are unqualified return elements.
 */
namespace GalraRio.SfcStartService {
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="SfcStartServiceWSServiceSoapBinding", Namespace=SfcStartServiceWSService.Ns)]
    public partial class SfcStartServiceWSService : SoapHttpClientProtocol {

        /// <summary>
        /// The binding, both message elements and every XML type below share this namespace.
        /// Elements outside it are not matched when the reply is deserialized.
        /// </summary>
        internal const string Ns = "http://manufacturing-papiservices/SfcStartServiceWSService";

        /// <remarks/>
        [SoapDocumentMethodAttribute("", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlArrayAttribute("startResponse", Namespace=Ns)]
        [return: XmlArrayItemAttribute("return", Form=XmlSchemaForm.Unqualified, IsNullable=false)]
        public StartSfcResponse[] start([XmlElementAttribute("start", Namespace=Ns)] start start1) {
            // In bare style, start1 is serialized as the whole start body element without a method
            // wrapper. The SOAP action string is empty.
            object[] results = this.Invoke("start", new object[] { start1 });
            // The startResponse array is the only result, so results[0] is the whole array.
            return ((StartSfcResponse[])(results[0]));
        }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=SfcStartServiceWSService.Ns)]
    public partial class start {
        /// <summary>
        /// Site, and every field of the request and response types, is an unqualified element,
        /// written without the service namespace.
        /// </summary>
        private string siteField;
        /// <summary>
        /// Because XmlElementAttribute sits on the array, each entry becomes its own repeated
        /// Request element rather than a child of a wrapper element.
        /// </summary>
        private StartSfcRequest[] requestField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string Site { get { return this.siteField; } set { this.siteField = value; } }
        /// <remarks/>
        [XmlElementAttribute("Request", Form=XmlSchemaForm.Unqualified)]
        public StartSfcRequest[] Request { get { return this.requestField; } set { this.requestField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=SfcStartServiceWSService.Ns)]
    public partial class StartSfcRequest {
        /// <summary>
        /// These three references are the only content of a request. A null value is left out of
        /// the XML, because these elements are not nillable.
        /// </summary>
        private string sfcRefField;
        private string operationRefField;
        private string resourceRefField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string sfcRef { get { return this.sfcRefField; } set { this.sfcRefField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string operationRef { get { return this.operationRefField; } set { this.operationRefField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string resourceRef { get { return this.resourceRefField; } set { this.resourceRefField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=SfcStartServiceWSService.Ns)]
    public partial class StartSfcResponse {
        /// <summary>
        /// Each field is a plain string. An element absent from the reply leaves its field null.
        /// </summary>
        private string sfcRefField;
        private string itemRefField;
        private string routerRefField;
        private string stepIdField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string sfcRef { get { return this.sfcRefField; } set { this.sfcRefField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string itemRef { get { return this.itemRefField; } set { this.itemRefField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string routerRef { get { return this.routerRefField; } set { this.routerRefField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string stepId { get { return this.stepIdField; } set { this.stepIdField = value; } }
    }
}
