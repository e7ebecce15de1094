using System.Runtime.Serialization;
using System.ServiceModel;

namespace CW_WCF
{
    /// <summary>
    /// CompositeType - Ein Datenvertrag in dem Parameter verwendet werden um mit dem Service zu kommunizieren
    /// </summary>
    [DataContract]
    public class CompositeType
    {
        /// <summary>
        /// DataContractSerializer does not run field initializers when it deserializes, so a member
        /// left out of a message arrives as false or null rather than true or "Hello ".
        /// </summary>
        bool boolValue = true;
        string stringValue = "Hello ";

        /// <summary>
        /// Both members travel in the contract. A client that omits BoolValue sends false, and the
        /// service then leaves StringValue unchanged.
        /// </summary>
        [DataMember]
        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; }
        }

        [DataMember]
        public string StringValue
        {
            get { return stringValue; }
            set { stringValue = value; }
        }
    }
}
