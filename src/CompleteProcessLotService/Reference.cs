/*
 * Calls the ctiCompleteProcessLotForEach SOAP operation and defines the XML shapes it exchanges.
 * The client method builds nothing itself. It passes a ctiCompleteProcessLotForEach wrapper to the
 * inherited Invoke, which sends it as the bare body element. That wrapper holds a
 * completeProcessLotForEachRequest with site, resource, processLot, operation and
 * operationRevision. The reply is read into ctiCompleteProcessLotForEachResponse, whose return
 * object gives an overall code and message plus one completeSfcArrayData per returned entry.
 */
namespace GalraRio.CompleteProcessLotService {
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="CtiCompleteProcessLotForEachServiceServiceSoapBinding", Namespace=CtiCompleteProcessLotForEachServiceService.Ns)]
    public partial class CtiCompleteProcessLotForEachServiceService : SoapHttpClientProtocol {

        /// <summary>
        /// Namespace of this operation's body elements. Every XmlType in this namespace block
        /// points here, while child elements stay unqualified.
        /// </summary>
        internal const string Ns = "http://atlmeswebservice/CtiCompleteProcessLotForEachServiceService";

        /// <remarks/>
        [SoapDocumentMethodAttribute("", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("ctiCompleteProcessLotForEachResponse", Namespace=Ns)]
        public ctiCompleteProcessLotForEachResponse ctiCompleteProcessLotForEach([XmlElementAttribute("ctiCompleteProcessLotForEach", Namespace=Ns)] ctiCompleteProcessLotForEach ctiCompleteProcessLotForEach1) {
            // Bare style makes the argument the whole ctiCompleteProcessLotForEach body element.
            // The SOAPAction is empty, and the endpoint comes from the inherited Url property.
            object[] results = this.Invoke("ctiCompleteProcessLotForEach", new object[] { ctiCompleteProcessLotForEach1 });
            // Slot 0 of Invoke's result is the deserialised reply. A SOAP fault is thrown by
            // Invoke before this cast is reached.
            return ((ctiCompleteProcessLotForEachResponse)(results[0]));
        }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CtiCompleteProcessLotForEachServiceService.Ns)]
    public partial class ctiCompleteProcessLotForEach {
        /// <summary>
        /// Body wrapper whose single child element is named CompleteProcessLotForEachRequest after
        /// the property.
        /// </summary>
        private completeProcessLotForEachRequest completeProcessLotForEachRequestField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public completeProcessLotForEachRequest CompleteProcessLotForEachRequest { get { return this.completeProcessLotForEachRequestField; } set { this.completeProcessLotForEachRequestField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CtiCompleteProcessLotForEachServiceService.Ns)]
    public partial class completeProcessLotForEachRequest {
        /// <summary>
        /// Five strings identify what is to be completed. Any string left null is left out of the
        /// request XML.
        /// </summary>
        private string siteField;
        private string resourceField;
        private string processLotField;
        private string operationField;
        private string operationRevisionField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string site { get { return this.siteField; } set { this.siteField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string resource { get { return this.resourceField; } set { this.resourceField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string processLot { get { return this.processLotField; } set { this.processLotField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string operation { get { return this.operationField; } set { this.operationField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string operationRevision { get { return this.operationRevisionField; } set { this.operationRevisionField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CtiCompleteProcessLotForEachServiceService.Ns)]
    public partial class ctiCompleteProcessLotForEachResponse {
        /// <summary>
        /// Reads the element named return; the @ only escapes the C# keyword.
        /// </summary>
        private completeProcessLotForEachResponse returnField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public completeProcessLotForEachResponse @return { get { return this.returnField; } set { this.returnField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CtiCompleteProcessLotForEachServiceService.Ns)]
    public partial class completeProcessLotForEachResponse {
        /// <summary>
        /// Overall result. code is an int that stays 0 if the element is absent, and message is its
        /// accompanying text.
        /// </summary>
        private int codeField;
        private string messageField;
        /// <summary>
        /// Repeated sfcArray elements directly under the result, with no wrapper element, become
        /// the entries of this array in reply order.
        /// </summary>
        private completeSfcArrayData[] sfcArrayField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public int code { get { return this.codeField; } set { this.codeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string message { get { return this.messageField; } set { this.messageField = value; } }
        /// <remarks/>
        [XmlElementAttribute("sfcArray", Form=XmlSchemaForm.Unqualified)]
        public completeSfcArrayData[] sfcArray { get { return this.sfcArrayField; } set { this.sfcArrayField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CtiCompleteProcessLotForEachServiceService.Ns)]
    public partial class completeSfcArrayData {
        /// <summary>
        /// Per-entry result. Unlike the overall int code, this code is a string, and operation, sfc
        /// and nc also come back as unparsed text.
        /// </summary>
        private string codeField;
        private string operationField;
        private string sfcField;
        private string ncField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string code { get { return this.codeField; } set { this.codeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string operation { get { return this.operationField; } set { this.operationField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string sfc { get { return this.sfcField; } set { this.sfcField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string nc { get { return this.ncField; } set { this.ncField = value; } }
    }
}
