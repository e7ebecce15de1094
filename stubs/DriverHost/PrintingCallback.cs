// Stand-in for the SCADA runtime's driver: the callback side, which prints every change notification.
using System;
using CW_WCF;

namespace DriverHost
{
    /// <summary>
    /// Receives OnChangeNotification from the endpoint service and prints it as it comes.
    /// </summary>
    class PrintingCallback : ICwOpcDuplexCallback
    {
        public void OnChangeNotification(int ChannelNumber, object Value)
        {
            Console.WriteLine("OnChangeNotification " + ChannelNumber + " = " + Program.Show(Value));
        }
    }
}
