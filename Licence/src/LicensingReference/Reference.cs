namespace Licence.LicensingReference {
    using System.Runtime.Serialization;
    using System;
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="InstallationStatus", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public enum InstallationStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Completed = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InterruptedByUser = 3,
    }
}

namespace Licence.LicensingReference {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <summary>
    /// ILicensing
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://webservices.vendor.example/", ConfigurationName="LicensingReference.ILicensing")]
    public interface ILicensing {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservices.vendor.example/ILicensing/Activate", ReplyAction="http://webservices.vendor.example/ILicensing/ActivateResponse")]
        LicenseActivationResponse Activate(LicenseActivationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservices.vendor.example/ILicensing/RenewalFreeLicence", ReplyAction="http://webservices.vendor.example/ILicensing/RenewalFreeLicenceResponse")]
        RenewalFreeLicenceResponse RenewalFreeLicence(RenewalFreeLicenceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservices.vendor.example/ILicensing/Register", ReplyAction="http://webservices.vendor.example/ILicensing/RegisterResponse")]
        LicenseRegistrationResponse Register(LicenseRegistrationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservices.vendor.example/ILicensing/Validate", ReplyAction="http://webservices.vendor.example/ILicensing/ValidateResponse")]
        LicenseValidationResponse Validate(LicenseValidationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservices.vendor.example/ILicensing/InstallationEnded", ReplyAction="http://webservices.vendor.example/ILicensing/InstallationEndedResponse")]
        InstallationInformationResponse InstallationEnded(InstallationInformationRequest request);
    }
}

namespace Licence.LicensingReference {
    // The request and response contracts and the client of ILicensing, in the shape of the
    // generated proxy; their members are those LicenceUtils uses. Nothing calls Validate, so the
    // members of its contracts are assumed.

    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseActivationRequest", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class LicenseActivationRequest {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string License { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime InstallTime { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseActivationResponse", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class LicenseActivationResponse {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Status { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Info { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string License { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RenewalFreeLicenceRequest", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class RenewalFreeLicenceRequest {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string License { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime InstallTime { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RenewalFreeLicenceResponse", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class RenewalFreeLicenceResponse {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Status { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Info { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string License { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseRegistrationRequest", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class LicenseRegistrationRequest {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string License { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime InstallTime { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool InstallationOnly { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseRegistrationResponse", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class LicenseRegistrationResponse {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Status { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Info { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseValidationRequest", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class LicenseValidationRequest {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string License { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime InstallTime { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseValidationResponse", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class LicenseValidationResponse {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Status { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Info { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="InstallationInformationRequest", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class InstallationInformationRequest {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public InstallationStatus InstallationStatus { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string License { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime InstallTime { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="InstallationInformationResponse", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class InstallationInformationResponse {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Status { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Info { get; set; }
    }

    /// <summary>
    /// The endpoint comes from the program's .config (contract "LicensingReference.ILicensing").
    /// </summary>
    public partial class LicensingClient : System.ServiceModel.ClientBase<ILicensing>, ILicensing {
        
        public LicensingClient() {
        }
        
        public LicenseActivationResponse Activate(LicenseActivationRequest request) {
            return base.Channel.Activate(request);
        }
        
        public RenewalFreeLicenceResponse RenewalFreeLicence(RenewalFreeLicenceRequest request) {
            return base.Channel.RenewalFreeLicence(request);
        }
        
        public LicenseRegistrationResponse Register(LicenseRegistrationRequest request) {
            return base.Channel.Register(request);
        }
        
        public LicenseValidationResponse Validate(LicenseValidationRequest request) {
            return base.Channel.Validate(request);
        }
        
        public InstallationInformationResponse InstallationEnded(InstallationInformationRequest request) {
            return base.Channel.InstallationEnded(request);
        }
    }
}
