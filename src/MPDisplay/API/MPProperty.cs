namespace MPDisplay.API {
    using System.Runtime.Serialization;

    /// <summary>
    /// A skin tag such as "#Title" and the value the media center gives it.
    /// </summary>
    [DataContract]
    public class MPProperty {
        [DataMember]
        public string Tag { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
