/*
 * Client for the form (floor) service. It reads floor records, either all of them or one by id,
 * and writes back per-id status, alarm and flag values plus a heartbeat keyed by PC. Every method
 * passes its arguments in parameter order to SoapHttpClientProtocol.Invoke and casts the first
 * result. All update methods return this namespace's MsgRsp, which is serialized as FormMsgRsp.
 * The file also adds a tray_code member to the partial RenriraSysService.SysFloorTable.
 */
namespace GalraRio.renriraFormService {
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using GalraRio.RenriraSysService;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="RenriraInterfaceForFormSoap", Namespace="http://tempuri.org/")]
    public partial class RenriraInterfaceForForm : SoapHttpClientProtocol {

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/GetListFormByAll", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public FormListDataRsp GetListFormByAll() {
            // This call takes no arguments, so an empty array is passed. The records come back in
            // FormListDataRsp.data.
            object[] results = this.Invoke("GetListFormByAll", new object[0]);
            return ((FormListDataRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/GetListFormByID", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public FormDataRsp GetListFormByID(int id) {
            // FormDataRsp adds nothing to FloorDataRsp except its own XML type name, so the record
            // is read through the base type's members.
            object[] results = this.Invoke("GetListFormByID", new object[] { id });
            return ((FormDataRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/UpdateFloorStatus", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MsgRsp UpdateFloorStatus(int id, int status) {
            // id and status go as int elements, in that order. The cast in the next line expects
            // FormMsgRsp, not the tray service's TrayMsgRsp.
            object[] results = this.Invoke("UpdateFloorStatus", new object[] { id, status });
            return ((MsgRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/UpdateMacAlarm", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MsgRsp UpdateMacAlarm(int id, string alarm) {
            // Unlike the other update methods, this one sends the alarm as a string rather than an
            // int.
            object[] results = this.Invoke("UpdateMacAlarm", new object[] { id, alarm });
            return ((MsgRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/UpdateGetPutAns", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MsgRsp UpdateGetPutAns(int id, int status) {
            // Same shape as UpdateFloorStatus: the id comes first, then an int status.
            object[] results = this.Invoke("UpdateGetPutAns", new object[] { id, status });
            return ((MsgRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/UpdateNeedleBedSmoke", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MsgRsp UpdateNeedleBedSmoke(int id, int alarm) {
            // Here alarm is an int value, while UpdateMacAlarm sends alarm text.
            object[] results = this.Invoke("UpdateNeedleBedSmoke", new object[] { id, alarm });
            return ((MsgRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/UpdateStartMac", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MsgRsp UpdateStartMac(int id, int status) {
            object[] results = this.Invoke("UpdateStartMac", new object[] { id, status });
            return ((MsgRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/UpdateManualAuto", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MsgRsp UpdateManualAuto(int id, int lockflag) {
            // lockflag is sent as a plain int.
            object[] results = this.Invoke("UpdateManualAuto", new object[] { id, lockflag });
            return ((MsgRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/UpdateSysLive", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MsgRsp UpdateSysLive(string pcid) {
            // The only update that is keyed by a pcid string instead of an int record id.
            object[] results = this.Invoke("UpdateSysLive", new object[] { pcid });
            return ((MsgRsp)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/UpdateFormResult", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MsgRsp UpdateFormResult(int id, int status) {
            // Another id-plus-int update with the same argument order as UpdateFloorStatus.
            object[] results = this.Invoke("UpdateFormResult", new object[] { id, status });
            return ((MsgRsp)(results[0]));
        }
    }

    /// <remarks/>
    [XmlTypeAttribute(TypeName="FormMsgRsp", Namespace="http://tempuri.org/")]
    public partial class MsgRsp : RenriraSysService.MsgRsp {
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class FormDataRsp : FloorDataRsp {
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class FormListDataRsp : MsgRsp {
        /// <summary>
        /// Stays null when the response has no data element.
        /// </summary>
        private SysFloorTable[] dataField;
        /// <remarks/>
        public SysFloorTable[] data { get { return this.dataField; } set { this.dataField = value; } }
    }
}

namespace GalraRio.RenriraSysService {

    public partial class SysFloorTable {
        /// <summary>
        /// With this field, the records in FormListDataRsp.data also carry a tray code. It stays
        /// null when the service sends none.
        /// </summary>
        private string tray_codeField;
        /// <remarks/>
        public string tray_code { get { return this.tray_codeField; } set { this.tray_codeField = value; } }
    }
}
