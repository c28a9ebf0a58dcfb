namespace MPDisplay.API {
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A connected user: a display with the properties it wants pushed, or the media center's plugin.
    /// </summary>
    [DataContract]
    public class MPDisplayUser {
        public MPDisplayUser(string userName, List<MPProperty> properties) {
            this.UserName = userName;
            this.Properties = properties;
        }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public List<MPProperty> Properties { get; set; }
    }
}
