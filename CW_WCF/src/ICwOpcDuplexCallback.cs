using System.ServiceModel;

namespace CW_WCF
{
    /// <summary>
    /// ICwOpcDuplexCallback - Schnittstellendeklaration eines Duplex-Callback-Vertrags
    /// </summary>
    public interface ICwOpcDuplexCallback
    {
        /// <summary>
        /// OnChangeNotification - Meldet Änderungen der Kanalwerte an den Server
        /// </summary>
        /// <param name="ChannelNumber"> Kanalnummer </param>
        /// <param name="Value"> Kanalwert </param>
        [OperationContract(IsOneWay = true)]
    void OnChangeNotification(int ChannelNumber, object Value);
    }
}
