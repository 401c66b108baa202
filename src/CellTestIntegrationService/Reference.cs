/*
 * Calls three operations of one SOAP web service and defines the XML shapes of the messages they
 * exchange. Each client method hands its request wrapper to the inherited Invoke of
 * SoapHttpClientProtocol. Invoke serialises the wrapper with XmlSerializer as the single body
 * element and deserialises the reply into the matching response wrapper. Every wrapper holds one
 * inner object. Request objects carry strings such as site, processLot and resource, and result
 * objects carry a numeric code, a message and the payload. Wrapper elements live in the namespace
 * held by Ns, while their child elements are written unqualified.
 */
namespace GalraRio.CellTestIntegrationService {
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="CellTestIntegrationServiceServiceSoapBinding", Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class CellTestIntegrationServiceService : SoapHttpClientProtocol {

        /// <summary>
        /// Namespace of the body elements for all three operations. Every XmlType and XmlElement
        /// attribute in this namespace block refers to it, so changing this text changes the
        /// element names that are sent and expected for every call.
        /// </summary>
        internal const string Ns = "http://atlmeswebservice/CellTestIntegrationServiceService";

        /// <remarks/>
        [SoapDocumentMethodAttribute("", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("getCellListByTrayIdResponse", Namespace=Ns)]
        public getCellListByTrayIdResponse getCellListByTrayId([XmlElementAttribute("getCellListByTrayId", Namespace=Ns)] getCellListByTrayId getCellListByTrayId1) {
            // Invoke reads this method's attributes. With Bare style the argument becomes the
            // whole getCellListByTrayId body element, and the SOAPAction is the empty string given
            // above. The endpoint comes from the inherited Url property.
            object[] results = this.Invoke("getCellListByTrayId", new object[] { getCellListByTrayId1 });
            // Invoke returns one slot per return value, and slot 0 holds the deserialised
            // getCellListByTrayIdResponse. A SOAP fault is raised as an exception from Invoke, so
            // it never reaches this cast.
            return ((getCellListByTrayIdResponse)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("getProcessFilePathByTrayIdResponse", Namespace=Ns)]
        public getProcessFilePathByTrayIdResponse getProcessFilePathByTrayId([XmlElementAttribute("getProcessFilePathByTrayId", Namespace=Ns)] getProcessFilePathByTrayId getProcessFilePathByTrayId1) {
            // Same round trip as getCellListByTrayId, but the wrapper carries a
            // processFilePathRequest and the payload of the reply is a single processFilePath
            // string.
            object[] results = this.Invoke("getProcessFilePathByTrayId", new object[] { getProcessFilePathByTrayId1 });
            return ((getProcessFilePathByTrayIdResponse)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("getChannelStatusResponse", Namespace=Ns)]
        public getChannelStatusResponse getChannelStatus([XmlElementAttribute("getChannelStatus", Namespace=Ns)] getChannelStatus getChannelStatus1) {
            // Same round trip for channel status. This reply reports its outcome in returnCode
            // rather than in code.
            object[] results = this.Invoke("getChannelStatus", new object[] { getChannelStatus1 });
            return ((getChannelStatusResponse)(results[0]));
        }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public enum ModeTrayMatrix {
        /// <remarks/>
        ROWFIRST,
        /// <remarks/>
        COLUMNFIRST,
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class getCellListByTrayId {
        /// <summary>
        /// Body wrapper for getCellListByTrayId. Its only child element is named CellListRequest
        /// after the property, so renaming the property changes what the service receives.
        /// </summary>
        private cellListRequest cellListRequestField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public cellListRequest CellListRequest { get { return this.cellListRequestField; } set { this.cellListRequestField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class cellListRequest {
        /// <summary>
        /// Tray query key. The site and processLot strings are sent as given, and a string left
        /// null is omitted from the XML.
        /// </summary>
        private string siteField;
        private string processLotField;
        /// <summary>
        /// mode is a value type, so it is always written. Left unset it holds 0, which is ROWFIRST.
        /// </summary>
        private ModeTrayMatrix modeField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string site { get { return this.siteField; } set { this.siteField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string processLot { get { return this.processLotField; } set { this.processLotField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public ModeTrayMatrix mode { get { return this.modeField; } set { this.modeField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class getCellListByTrayIdResponse {
        /// <summary>
        /// Result wrapper. The @ only escapes the C# keyword, so the XML element read here is named
        /// return.
        /// </summary>
        private cellListResponse returnField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public cellListResponse @return { get { return this.returnField; } set { this.returnField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class cellListResponse {
        /// <summary>
        /// code is an int that stays 0 when the reply lacks the element. message is the text that
        /// comes with it.
        /// </summary>
        private int codeField;
        private string messageField;
        /// <summary>
        /// Each sfcList element directly inside the result becomes one entry of this array, in
        /// document order. There is no enclosing list element.
        /// </summary>
        private string[] sfcListField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public int code { get { return this.codeField; } set { this.codeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string message { get { return this.messageField; } set { this.messageField = value; } }
        /// <remarks/>
        [XmlElementAttribute("sfcList", Form=XmlSchemaForm.Unqualified)]
        public string[] sfcList { get { return this.sfcListField; } set { this.sfcListField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class getProcessFilePathByTrayId {
        /// <summary>
        /// Body wrapper for getProcessFilePathByTrayId. Its child element is named
        /// ProcessFilePathRequest after the property.
        /// </summary>
        private processFilePathRequest processFilePathRequestField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public processFilePathRequest ProcessFilePathRequest { get { return this.processFilePathRequestField; } set { this.processFilePathRequestField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class processFilePathRequest {
        /// <summary>
        /// Besides site and processLot, this request names an operation, its revision and a
        /// resource. Each string is sent only when it is not null.
        /// </summary>
        private string siteField;
        private string processLotField;
        private string operationField;
        /// <summary>
        /// mode is typed as LA_05_00_PublicPara.Model.MesProcessMode, not ModeTrayMatrix, so the
        /// two tray queries take different mode types. As a value type it is always written.
        /// </summary>
        private LA_05_00_PublicPara.Model.MesProcessMode modeField;
        private string operationRevisionField;
        private string resourceField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string site { get { return this.siteField; } set { this.siteField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string processLot { get { return this.processLotField; } set { this.processLotField = value; } }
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
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class getProcessFilePathByTrayIdResponse {
        /// <summary>
        /// Result wrapper, read from the element named return.
        /// </summary>
        private processFilePathResponse returnField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public processFilePathResponse @return { get { return this.returnField; } set { this.returnField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class processFilePathResponse {
        /// <summary>
        /// Alongside code and message, this reply carries one path string in processFilePath.
        /// </summary>
        private int codeField;
        private string messageField;
        private string processFilePathField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public int code { get { return this.codeField; } set { this.codeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string message { get { return this.messageField; } set { this.messageField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string processFilePath { get { return this.processFilePathField; } set { this.processFilePathField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class getChannelStatus {
        /// <summary>
        /// Body wrapper for getChannelStatus. Its child element is named ChannelStatusRequest after
        /// the property.
        /// </summary>
        private channelStatusRequest channelStatusRequestField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public channelStatusRequest ChannelStatusRequest { get { return this.channelStatusRequestField; } set { this.channelStatusRequestField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class channelStatusRequest {
        /// <summary>
        /// Channel query by site, resource and tier, all sent as strings. Unlike the tray requests,
        /// it carries no processLot.
        /// </summary>
        private string siteField;
        private string resourceField;
        private string tierField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string site { get { return this.siteField; } set { this.siteField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string resource { get { return this.resourceField; } set { this.resourceField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string tier { get { return this.tierField; } set { this.tierField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class getChannelStatusResponse {
        /// <summary>
        /// Result wrapper for the channel query, read from the element named return.
        /// </summary>
        private channelStatusResponse returnField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public channelStatusResponse @return { get { return this.returnField; } set { this.returnField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class channelStatusResponse {
        /// <summary>
        /// This reply holds its outcome in returnCode, so code written against the tray replies
        /// must read this name instead. It stays 0 if the element is missing.
        /// </summary>
        private int returnCodeField;
        private string messageField;
        /// <summary>
        /// Repeated channelStatusList elements directly under the result are gathered into this
        /// array in reply order, with no wrapper element.
        /// </summary>
        private channelStatus[] channelStatusListField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public int returnCode { get { return this.returnCodeField; } set { this.returnCodeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string message { get { return this.messageField; } set { this.messageField = value; } }
        /// <remarks/>
        [XmlElementAttribute("channelStatusList", Form=XmlSchemaForm.Unqualified)]
        public channelStatus[] channelStatusList { get { return this.channelStatusListField; } set { this.channelStatusListField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=CellTestIntegrationServiceService.Ns)]
    public partial class channelStatus {
        /// <summary>
        /// One list entry. channel and status both arrive as strings and are not parsed here.
        /// </summary>
        private string channelField;
        private string statusField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string channel { get { return this.channelField; } set { this.channelField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string status { get { return this.statusField; } set { this.statusField = value; } }
    }
}
