using System;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace CW_WCF
{
    /// <summary>
    /// CwOpcService Klasse - Diese Klasse ist für die Buisness-Layer verantworltlich
    /// </summary>
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any,InstanceContextMode = InstanceContextMode.PerSession)]
    public class CwOpcService : ICwOpcService
    {

        /// <summary>
        /// CallCwOpc - Virtuelle Referenzklasse
        /// </summary>
        public static CwOpc CallCwOpc;
        /// <summary>
        /// CwService - Service Referenz für alle Instanzen
        /// </summary>
        public static CwOpcService CwService;
        /// <summary>
        /// Callback: Referenzschnittstelle
        /// </summary>
        public ICwOpcDuplexCallback Callback = null;

        /// <summary>
        /// CwOpcService - Konstruktur
        /// </summary>
        public CwOpcService()
        {
            // The service is per session, but this field is static, so it always points at the
            // most recently created session. Earlier sessions are no longer reachable through it.
            CwService = this;
            //Fehlendererkennung zur Terminierung aufrufen wenn ein Error erkannt wird
            OperationContext.Current.Channel.Closed += new EventHandler(ChannelError);
            // A faulted channel is usually closed afterwards as well, so ChannelError can fire
            // twice for the same session. OperationContext.Current is only set while WCF builds
            // the instance for a call. Constructing this class outside that call throws
            // NullReferenceException.
            OperationContext.Current.Channel.Faulted += new EventHandler(ChannelError);
        }

        /// <summary>
        /// ChannelError - Fehlererkennung
        /// </summary>
        /// <param name="sender"> Aufrufendes Objekt </param>
        /// <param name="e"> Eigenschaften der Ereignisdaten </param>
        public void ChannelError(object sender, EventArgs e)
        {
            // CallCwOpc is static and must be assigned before the first session ends. If it is
            // null, this handler throws inside the channel event.
            CallCwOpc.ChannelError();
        }

        /// <summary>
        /// Connect - Verbindet den Server mit einem OPC` UA Knoten
        /// </summary>
        /// <param name="URL"> URI </param>
        /// <param name="Security"> Aktivert / Deaktiviert Verschlüsselung </param>
        /// <param name="UserName"> Nutzername </param>
        /// <param name="Password"> Passwort </param>
        /// <param name="ErrorString"> String des Errorcodes </param>
        /// <returns> Verbindungsstatus </returns>
        public bool Connect(string URL, bool Security, string UserName, string Password, out StringBuilder ErrorString)
        {
            // The callback channel is captured only here. Until a session calls Connect, Callback
            // stays null, and OnChangeNotification on that instance throws NullReferenceException.
            Callback = OperationContext.Current.GetCallbackChannel<ICwOpcDuplexCallback>();
            // The client's arguments pass unchanged to the single shared backend. Every session
            // uses the same CallCwOpc, so one connection state is shared by all clients.
            return CallCwOpc.Connect(URL, Security, UserName, Password, out ErrorString);
        }

        /// <summary>
        /// Disconnect - Beendet die OPC` UA Verbindung
        /// </summary>
        /// <returns> Verbindungsstatus </returns>
        public bool Disconnect()
        {
            return CallCwOpc.Disconnect();
        }

        /// <summary>
        /// AddGroup - Erstellt Die Baseklasse für Subscriptions
        /// </summary>
        /// <param name="UpdateRate"> Anfragenintervall </param>
        /// <param name="GroupHandle"> Variable mit der angelegten Gruppenreferenz</param>
        /// <returns> Erfolg </returns>
        public bool AddGroup(int UpdateRate, out int GroupHandle)
        {
            // On failure the base backend returns int.MaxValue as the handle, and clients should
            // not pass that value to AddItem or UpdateGroup.
            return CallCwOpc.AddGroup(UpdateRate,out GroupHandle);
        }

        /// <summary>
        /// AddItem - Erstellt und fügt Berechtigungen als Subscription hinzu
        /// </summary>
        /// <param name="GroupHandle"> Gruppenreferenz </param>
        /// <param name="ChannelNumber"> Kanalnummer - Beliebig(Ganzzahl) </param>
        /// <param name="ChannelCount"> Anzahl der Kanäle - Anfragetiefe </param>
        /// <param name="NodeIdStr"> Knoten der angefragt wird </param>
        /// <param name="SamplingInterval"> Aktuelles Anfrageintervall (Einzelwert)</param>
        /// <returns> Erfolg </returns>
        public bool AddItem(int GroupHandle, int ChannelNumber, int ChannelCount, string NodeIdStr, int SamplingInterval)
        {
            return CallCwOpc.AddItem(GroupHandle, ChannelNumber,ChannelCount, NodeIdStr, SamplingInterval);
        }

        /// <summary>
        /// UpdateGroup - Aktualisiert Anfragegruppen und sendet diese an den Server
        /// </summary>
        /// <param name="GroupHandle"> Gruppenreferenz</param>
        /// <param name="ErrorString"> Ausgabe eines Fehlers als String </param>
        /// <returns> Erfolg </returns>
        public bool UpdateGroup(int GroupHandle, out StringBuilder ErrorString)
        {
            return CallCwOpc.UpdateGroup(GroupHandle,out ErrorString);
        }

        /// <summary>
        /// ReadS - Rechnet auf einzelwertbasis
        /// </summary>
        /// <param name="ChannelNumber"> Kanalnummern </param>
        /// <param name="Value"> Array as Objekt mit den aktuellen Wertem </param>
        /// <param name="Result"> Rückgabe des Ergebnisses ist gut/schlecht/kann nicht gelesen werden</param>
        /// <returns> Erfolg </returns>
        public bool ReadS(int[] ChannelNumber, out object[] Value, out object[] Result)
        {
            // Value and Result are whatever the backend returns, which can be null when the call
            // fails.
            return CallCwOpc.ReadS(ChannelNumber, out Value, out Result);
        }

        /// <summary>
        /// ReadS_Start - Startet das Synchrone lesen, Maximale Anfragenzahl angeben
        /// </summary>
        /// <param name="Items"> Anzahl der Parallelen Abfragen für ReadS mehr erfolgt ein FAIL</param>
        /// <returns> Error </returns>
        public bool ReadS_Start(int Items)
        {
            // The bulk read sequence expected here is ReadS_Start, then ReadS_AddRequest per
            // index, then ReadS_Read, then ReadS_GetResult. This class only forwards the calls and
            // does not check their order.
            return CallCwOpc.ReadS_Start(Items);
        }

        /// <summary>
        /// ReadS_AddRequest -  Fügt zusätzliche Vorhandene Kanäle zur Abfrage
        /// </summary>
        /// <param name="Idx"> Parallele Bulk Reads Position (Gruppenreferenz)</param>
        /// <param name="Items"> Anzahl der Anfragen </param>
        /// <param name="ChannelNumber"> Kanalnummern </param>
        /// <returns> Erfolg </returns>
        public bool ReadS_AddRequest(int Idx, int Items, int[] ChannelNumber)
        {
            return CallCwOpc.ReadS_AddRequest(Idx, Items, ChannelNumber);
        }

        /// <summary>
        /// ReadS_Read - Sendet Bulk Read Anfragen zum Server
        /// </summary>
        /// <returns> Erfolg </returns>
        public bool ReadS_Read()
        {
            return CallCwOpc.ReadS_Read();
        }

        /// <summary>
        /// ReadS_GetResult - Bulk Read Anfrage Ergebnisse abfragen
        /// </summary>
        /// <param name="Idx"> Gruppenreferenz </param>
        /// <param name="Items"> Anzahl der Items in der Anfrage </param>
        /// <param name="Value"> Rückgabe der Werte </param>
        /// <param name="Result"> Rückgabe des Gruppenergebnisses </param>
        /// <returns> Erfolg </returns>
        public bool ReadS_GetResult(int Idx, int Items,out object[] Value, out object[] Result)
        {
            return CallCwOpc.ReadS_GetResult(Idx, Items,out Value,out Result);
        }

        /// <summary>
        /// WriteS - Schreibt die Kanäle die in Subslist enthalten jedoch nicht in
        /// der Anfrageliste sind in den Server, SubsList muss Schreibrechte haben!
        /// </summary>
        /// <param name="ChannelNumber"> Kanalnummern </param>
        /// <param name="Value"> Kanalwerte Array </param>
        /// <returns> Erfolg </returns>
        public bool WriteS(int[] ChannelNumber, ref object[] Value)
        {
            // The array returned by the backend replaces the client's array in the reply, because
            // the parameter is ref.
            return CallCwOpc.WriteS(ChannelNumber, ref Value);
        }

        /// <summary>
        /// CompositeType - Parameter für die Kommunikation mit dem Server
        /// </summary>
        /// <param name="composite"> Compositype-Objekt </param>
        /// <returns> Ausgabe des Compositypes </returns>
        public CompositeType GetDataUsingDataContract(CompositeType composite)
        {
            // A null argument becomes a fault for the client, not an empty reply.
            if (composite == null)
            {
                throw new ArgumentNullException("composite");
            }
            // With BoolValue true, "Hello " becomes "Hello Suffix". The same instance is changed
            // and sent back.
            if (composite.BoolValue)
            {
                composite.StringValue += "Suffix";
            }
            return composite;
        }

        /// <summary>
        /// QueryErrorCode - Rückgabe des Fehlercodes als String
        /// </summary>
        /// <param name="ErrorCode"> Fehlercode </param>
        /// <param name="ErrorText"> Fehlertext </param>
        /// <returns> Erfolg </returns>
        public bool QueryErrorCode(uint ErrorCode, out StringBuilder ErrorText)
        {
            return CallCwOpc.QueryErrorCode(ErrorCode, out ErrorText);
        }

        /// <summary>
        /// OnChangeNotification - Meldet Änderungen der Kanalwerte an den Server
        /// </summary>
        /// <param name="ChannelNumber"> Kanalnummer </param>
        /// <param name="Value"> Kanalwert </param>
        public void OnChangeNotification(int ChannelNumber, object Value)
        {
            // The call is one-way, so it returns without waiting for the client to handle it. A
            // closed or faulted callback channel can still throw here.
            Callback.OnChangeNotification(ChannelNumber, Value);
        }

        /// <summary>
        /// SetDebug - Bitweises Setzen des Servers Debugs
        /// </summary>
        /// <param name="Debug"> 1=Error, 2=Trace, 3=Info, 4=ErrorText (i.E. Debug=5 für Error & Text) </param>
        public virtual void SetDebug(uint Debug)
        {
            // The value is forwarded without checking. For example, 5 combines 1 (Error) and 4
            // (ErrorText).
            CallCwOpc.SetDebug(Debug);
        }

        /// <summary>
        /// SetParameter - Setzt die NULLBAND Konstante 
        /// </summary>
        /// <param name="Parameter"> 0=Nullband </param>
        /// <param name="Value"> 1000 default </param>
        public virtual void SetParameter(uint Parameter, uint Value)
        {
            // Parameter 0 selects the null band. Other parameter numbers are passed through, and
            // what they do depends on the backend.
            CallCwOpc.SetParameter(Parameter,Value);
        }



    }


}
