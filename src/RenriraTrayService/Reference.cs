/*
 * Client for the tray service. GetTrayInfo looks up the battery codes held by a tray code, and
 * UpdateLoadStatusForTray reports a tray's load status. Each method hands its arguments to
 * SoapHttpClientProtocol.Invoke and casts the first returned object to the response type. Both
 * response types inherit from RenriraSysService.MsgRsp, and MsgRsp here is serialized under the
 * XML type name TrayMsgRsp.
 */
namespace GalraRio.RenriraTrayService {
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="RenriraInterfaceForTraySoap", Namespace="http://tempuri.org/")]
    public partial class RenriraInterfaceForTray : SoapHttpClientProtocol {

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/GetTrayInfo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public TrayDataRsp GetTrayInfo(string traycode) {
            // Invoke serializes the argument array as the wrapped request elements. results[0]
            // holds the deserialized return value.
            object[] results = this.Invoke("GetTrayInfo", new object[] { traycode });
            return ((TrayDataRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/UpdateLoadStatusForTray", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MsgRsp UpdateLoadStatusForTray(string traycode, int load_status) {
            // The arguments are written in this order, traycode first and load_status second, and
            // load_status travels as an int element.
            object[] results = this.Invoke("UpdateLoadStatusForTray", new object[] { traycode, load_status });
            return ((MsgRsp)(results[0]));
        }
    }

    /// <remarks/>
    [XmlTypeAttribute(TypeName="TrayMsgRsp", Namespace="http://tempuri.org/")]
    public partial class MsgRsp : RenriraSysService.MsgRsp {
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class TrayDataRsp : MsgRsp {
        /// <summary>
        /// Stays null when the response carries no data element.
        /// </summary>
        private TrayData dataField;
        /// <remarks/>
        public TrayData data { get { return this.dataField; } set { this.dataField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class TrayData {
        /// <summary>
        /// All of the tray's battery codes arrive as a single string, which this type does not
        /// split.
        /// </summary>
        private string battcodesField;
        /// <remarks/>
        public string battcodes { get { return this.battcodesField; } set { this.battcodesField = value; } }
    }
}
