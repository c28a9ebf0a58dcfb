namespace MPDisplay.API {
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The items of the skin list whose tag is Tag.
    /// </summary>
    [DataContract]
    public class MPGUIList {
        [DataMember]
        public string Tag { get; set; }

        [DataMember]
        public List<string> Items { get; set; }
    }
}
