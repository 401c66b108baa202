/*
 * Declares the SOAP message types for a charge service. The request, wrapped in miDGChargeMethod,
 * carries a site, an SFC and two decimal readings named ocv and devicecurrent. The reply sits
 * under the return element of miDGChargeMethodResponse and gives a code, a message, a time text
 * and an SFC. All types share the namespace constant on the client class and write unqualified
 * child elements.
 */
namespace GalraRio.MiDGChargeService {
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="MiDGChargeServiceServiceSoapBinding", Namespace=MiDGChargeServiceService.Ns)]
    public partial class MiDGChargeServiceService : SoapHttpClientProtocol {

        /// <summary>
        /// Each XmlType attribute in this file refers to this constant, which keeps the request and
        /// reply types in one namespace.
        /// </summary>
        internal const string Ns = "http://atlmeswebservice/MiDGChargeServiceService";
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiDGChargeServiceService.Ns)]
    public partial class miDGChargeMethod {
        private miDGChargeRequest miDGChargeRequestField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public miDGChargeRequest MiDGChargeRequest { get { return this.miDGChargeRequestField; } set { this.miDGChargeRequestField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiDGChargeServiceService.Ns)]
    public partial class miDGChargeRequest {
        private string siteField;
        /// <summary>
        /// decimal fields are value types, so ocv and devicecurrent are always written. An unset
        /// reading goes out as 0 and is not left out.
        /// </summary>
        private decimal ocvField;
        /// <summary>
        /// A null sfc is left out of the request element.
        /// </summary>
        private string sfcField;
        private decimal devicecurrentField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string site { get { return this.siteField; } set { this.siteField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal ocv { get { return this.ocvField; } set { this.ocvField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string sfc { get { return this.sfcField; } set { this.sfcField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal devicecurrent { get { return this.devicecurrentField; } set { this.devicecurrentField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiDGChargeServiceService.Ns)]
    public partial class miDGChargeMethodResponse {
        /// <summary>
        /// Named with @ because the reply element is the keyword return.
        /// </summary>
        private miDGChargeResponse returnField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public miDGChargeResponse @return { get { return this.returnField; } set { this.returnField = value; } }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace=MiDGChargeServiceService.Ns)]
    public partial class miDGChargeResponse {
        /// <summary>
        /// A reply missing the code element deserializes with code 0.
        /// </summary>
        private int codeField;
        private string messageField;
        /// <summary>
        /// The time comes back as plain text and is not parsed into a date here.
        /// </summary>
        private string timeField;
        private string sfcField;
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public int code { get { return this.codeField; } set { this.codeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string message { get { return this.messageField; } set { this.messageField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string time { get { return this.timeField; } set { this.timeField = value; } }
        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string sfc { get { return this.sfcField; } set { this.sfcField = value; } }
    }
}
