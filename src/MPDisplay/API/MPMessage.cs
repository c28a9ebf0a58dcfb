namespace MPDisplay.API {
    using System.Runtime.Serialization;

    /// <summary>
    /// What a display asks the media center to do: the action its skin element names.
    /// </summary>
    [DataContract]
    public class MPMessage {
        [DataMember]
        public string Action { get; set; }
    }
}
