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
