namespace Dorsavan.UpdateManager.UpdateRepositoryClient {
    using System;

    // The rest of the generated service reference of the update repository (IUpdateScenario001.cs):
    // the members of the contracts are those UpdateManagerPlugin and ProductUpdate use.

    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateStatus", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public enum UpdateStatus {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OK = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoUpdate = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownProduct = 2,
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CheckForUpdateRequest", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class CheckForUpdateRequest {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProductVersion { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Guid ProductCode { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Guid PackageCode { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Guid UpgradeCode { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CheckForUpdateResponse", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class CheckForUpdateResponse {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public UpdateStatus Status { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Info { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Guid UpgradeCode { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Guid ProductCode { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProductVersion { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Guid PackageCode { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long PackageSize { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetPackageRequest", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    public partial class GetPackageRequest {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Guid ProductCode { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Guid PackageCode { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Guid UpgradeCode { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UpdateScenario001Client : System.ServiceModel.ClientBase<IUpdateScenario001>, IUpdateScenario001 {
        
        public UpdateScenario001Client() {
        }
        
        public CheckForUpdateResponse CheckForUpdate(CheckForUpdateRequest request) {
            return base.Channel.CheckForUpdate(request);
        }
        
        public System.IO.Stream GetPackage(GetPackageRequest request) {
            return base.Channel.GetPackage(request);
        }
    }
}
