namespace MPDisplay.API {
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Several properties pushed in one message.
    /// </summary>
    [DataContract]
    public class MPMultiMessage {
        [DataMember]
        public List<MPProperty> Properties { get; set; }
    }
}
