namespace CW_WCF
{
    /// <summary>
    /// ChannelValue Klasse - Enthält Kanalnummern und Kanalwerte
    /// </summary>
    public class ChannelValue
    {
        /// <summary>
        /// Hold the Value of A Channel
        /// </summary>
       public  object Value;

        /// <summary>
        /// Hold The ChannelNumber of A Channel
        /// </summary>
       public int ChannelNumber = int.MaxValue;
     }

}
