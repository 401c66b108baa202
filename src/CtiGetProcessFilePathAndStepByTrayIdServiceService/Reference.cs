/*
 * Calls the ctiGetProcessFilePathAndStepByTrayId SOAP operation. The operation takes site,
 * processLot, operation, operationRevision, resource and mode, and returns a process file path
 * together with a process step. The client method sends a ctiGetProcessFilePathAndStepByTrayId
 * wrapper through the inherited Invoke as the bare body element. It returns the reply wrapper
 * found in slot 0 of Invoke's result. The request has the same six fields as
 * processFilePathRequest of the tray service. The response adds processStep to code, message and
 * processFilePath.
 */
namespace GalraRio.CtiGetProcessFilePathAndStepByTrayIdServiceService {
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="CtiGetProcessFilePathAndStepByTrayIdServiceServiceSoapBinding", Namespace=CtiGetProcessFilePathAndStepByTrayIdServiceService.Ns)]
    public partial class CtiGetProcessFilePathAndStepByTrayIdServiceService : SoapHttpClientProtocol {

        /// <summary>
        /// Namespace of this operation's body elements. The XmlType attributes below refer to it,
        /// and child elements are unqualified.
        /// </summary>
        internal const string Ns = "http://atlmeswebservice/CtiGetProcessFilePathAndStepByTrayIdServiceService";

        /// <remarks/>
        [SoapDocumentMethodAttribute("", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("ctiGetProcessFilePathAndStepByTrayIdResponse", Namespace=Ns)]
        public ctiGetProcessFilePathAndStepByTrayIdResponse ctiGetProcessFilePathAndStepByTrayId([XmlElementAttribute("ctiGetProcessFilePathAndStepByTrayId", Namespace=Ns)] ctiGetProcessFilePathAndStepByTrayId ctiGetProcessFilePathAndStepByTrayId1) {
            // Bare style makes the argument the entire body element. The SOAPAction is empty, and
            // the endpoint comes from the inherited Url property.
            object[] results = this.Invoke("ctiGetProcessFilePathAndStepByTrayId", new object[] { ctiGetProcessFilePathAndStepByTrayId1 });
            // Faults are raised as exceptions by Invoke, so only a normal reply reaches this cast
            // from slot 0.
            return ((ctiGetProcessFilePathAndStepByTrayIdResponse)(results[0]));
        }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CtiGetProcessFilePathAndStepByTrayIdServiceService.Ns)]
    public partial class ctiGetProcessFilePathAndStepByTrayId {
        /// <summary>
        /// Body wrapper whose child element is named GetProcessFilePathAndStepByTrayIdRequest after
        /// the property. Renaming the property changes the XML that is sent.
        /// </summary>
        private getProcessFilePathAndStepByTrayIdRequest getProcessFilePathAndStepByTrayIdRequestField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public getProcessFilePathAndStepByTrayIdRequest GetProcessFilePathAndStepByTrayIdRequest { get { return this.getProcessFilePathAndStepByTrayIdRequestField; } set { this.getProcessFilePathAndStepByTrayIdRequestField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CtiGetProcessFilePathAndStepByTrayIdServiceService.Ns)]
    public partial class getProcessFilePathAndStepByTrayIdRequest {
        /// <summary>
        /// Strings left null are omitted from the XML. mode, being an enum value, is always
        /// written, and as 0 when never set.
        /// </summary>
        private string operationField;
        private LA_05_00_PublicPara.Model.MesProcessMode modeField;
        private string operationRevisionField;
        private string resourceField;
        private string siteField;
        private string processLotField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string operation { get { return this.operationField; } set { this.operationField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public LA_05_00_PublicPara.Model.MesProcessMode mode { get { return this.modeField; } set { this.modeField = value; } }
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
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CtiGetProcessFilePathAndStepByTrayIdServiceService.Ns)]
    public partial class ctiGetProcessFilePathAndStepByTrayIdResponse {
        /// <summary>
        /// Reads the element named return; the @ is only the C# keyword escape.
        /// </summary>
        private processFilePathAndStepResponse returnField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public processFilePathAndStepResponse @return { get { return this.returnField; } set { this.returnField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CtiGetProcessFilePathAndStepByTrayIdServiceService.Ns)]
    public partial class processFilePathAndStepResponse {
        /// <summary>
        /// code stays 0 when the element is missing. message, processFilePath and processStep are
        /// plain strings.
        /// </summary>
        private int codeField;
        private string messageField;
        private string processFilePathField;
        /// <summary>
        /// processStep is received as text and is not converted to a number here.
        /// </summary>
        private string processStepField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public int code { get { return this.codeField; } set { this.codeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string message { get { return this.messageField; } set { this.messageField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string processFilePath { get { return this.processFilePathField; } set { this.processFilePathField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string processStep { get { return this.processStepField; } set { this.processStepField = value; } }
    }
}
