namespace GalraRio.RenriraSysService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class SysFloorTable {
        
        private int idField;
        
        private int floor_typeField;
        
        private int get_put_typeField;
        
        private string sys_nameField;
        
        private string load_info1Field;
        
        private string load_info2Field;
        
        private System.Nullable<System.DateTime> relate_timeField;
        
        private int floor_statusField;
        
        private int load_statusField;
        
        private System.Nullable<System.DateTime> get_put_timeField;
        
        private int get_put_reqField;
        
        private System.Nullable<System.DateTime> req_timeField;
        
        private int get_put_ansField;
        
        private System.Nullable<System.DateTime> ans_timeField;
        
        private int availableField;
        
        private int alarmField;
        
        private System.Nullable<System.DateTime> start_timeField;
        
        private int set_timeField;
        
        private string floor_descriptionField;
        
        private int mac_priorityField;
        
        private int err_handleField;
        
        private string battery_codeField;
        
        private int battery_countField;
        
        private string info_preField;
        
        private int markingField;
        
        private string resourceField;
        
        private int in_idField;
        
        private int out_idField;
        
        private string remarksField;
        
        private string mac_alarmField;
        
        /// <remarks/>
        public int id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public int floor_type {
            get {
                return this.floor_typeField;
            }
            set {
                this.floor_typeField = value;
            }
        }
        
        /// <remarks/>
        public int get_put_type {
            get {
                return this.get_put_typeField;
            }
            set {
                this.get_put_typeField = value;
            }
        }
        
        /// <remarks/>
        public string sys_name {
            get {
                return this.sys_nameField;
            }
            set {
                this.sys_nameField = value;
            }
        }
        
        /// <remarks/>
        public string load_info1 {
            get {
                return this.load_info1Field;
            }
            set {
                this.load_info1Field = value;
            }
        }
        
        /// <remarks/>
        public string load_info2 {
            get {
                return this.load_info2Field;
            }
            set {
                this.load_info2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> relate_time {
            get {
                return this.relate_timeField;
            }
            set {
                this.relate_timeField = value;
            }
        }
        
        /// <remarks/>
        public int floor_status {
            get {
                return this.floor_statusField;
            }
            set {
                this.floor_statusField = value;
            }
        }
        
        /// <remarks/>
        public int load_status {
            get {
                return this.load_statusField;
            }
            set {
                this.load_statusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> get_put_time {
            get {
                return this.get_put_timeField;
            }
            set {
                this.get_put_timeField = value;
            }
        }
        
        /// <remarks/>
        public int get_put_req {
            get {
                return this.get_put_reqField;
            }
            set {
                this.get_put_reqField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> req_time {
            get {
                return this.req_timeField;
            }
            set {
                this.req_timeField = value;
            }
        }
        
        /// <remarks/>
        public int get_put_ans {
            get {
                return this.get_put_ansField;
            }
            set {
                this.get_put_ansField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> ans_time {
            get {
                return this.ans_timeField;
            }
            set {
                this.ans_timeField = value;
            }
        }
        
        /// <remarks/>
        public int available {
            get {
                return this.availableField;
            }
            set {
                this.availableField = value;
            }
        }
        
        /// <remarks/>
        public int alarm {
            get {
                return this.alarmField;
            }
            set {
                this.alarmField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> start_time {
            get {
                return this.start_timeField;
            }
            set {
                this.start_timeField = value;
            }
        }
        
        /// <remarks/>
        public int set_time {
            get {
                return this.set_timeField;
            }
            set {
                this.set_timeField = value;
            }
        }
        
        /// <remarks/>
        public string floor_description {
            get {
                return this.floor_descriptionField;
            }
            set {
                this.floor_descriptionField = value;
            }
        }
        
        /// <remarks/>
        public int mac_priority {
            get {
                return this.mac_priorityField;
            }
            set {
                this.mac_priorityField = value;
            }
        }
        
        /// <remarks/>
        public int err_handle {
            get {
                return this.err_handleField;
            }
            set {
                this.err_handleField = value;
            }
        }
        
        /// <remarks/>
        public string battery_code {
            get {
                return this.battery_codeField;
            }
            set {
                this.battery_codeField = value;
            }
        }
        
        /// <remarks/>
        public int battery_count {
            get {
                return this.battery_countField;
            }
            set {
                this.battery_countField = value;
            }
        }
        
        /// <remarks/>
        public string info_pre {
            get {
                return this.info_preField;
            }
            set {
                this.info_preField = value;
            }
        }
        
        /// <remarks/>
        public int marking {
            get {
                return this.markingField;
            }
            set {
                this.markingField = value;
            }
        }
        
        /// <remarks/>
        public string resource {
            get {
                return this.resourceField;
            }
            set {
                this.resourceField = value;
            }
        }
        
        /// <remarks/>
        public int in_id {
            get {
                return this.in_idField;
            }
            set {
                this.in_idField = value;
            }
        }
        
        /// <remarks/>
        public int out_id {
            get {
                return this.out_idField;
            }
            set {
                this.out_idField = value;
            }
        }
        
        /// <remarks/>
        public string remarks {
            get {
                return this.remarksField;
            }
            set {
                this.remarksField = value;
            }
        }
        
        /// <remarks/>
        public string mac_alarm {
            get {
                return this.mac_alarmField;
            }
            set {
                this.mac_alarmField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class MsgRsp {
        
        private bool resultField;
        
        private string msgField;
        
        /// <remarks/>
        public bool result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        /// <remarks/>
        public string msg {
            get {
                return this.msgField;
            }
            set {
                this.msgField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class FloorDataRsp {
        
        private bool resultField;
        
        private SysFloorTable dataField;
        
        private string msgField;
        
        /// <remarks/>
        public bool result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        /// <remarks/>
        public SysFloorTable data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        /// <remarks/>
        public string msg {
            get {
                return this.msgField;
            }
            set {
                this.msgField = value;
            }
        }
    }
}
