using System;
using System.Text;
using System.ServiceModel;

namespace CW_WCF
{
    /// <summary>
    /// ICwOpcService - Schnittstellendeklaration eines Services
    /// </summary>
    [ServiceContract(CallbackContract=typeof(ICwOpcDuplexCallback))]
    public interface ICwOpcService
    {
        /// <summary>
        /// Connect - Verbindet den Server mit einem OPC` UA Knoten
        /// </summary>
        /// <param name="URL"> URI </param>
        /// <param name="Security"> Aktivert / Deaktiviert Verschlüsselung </param>
        /// <param name="UserName"> Nutzername </param>
        /// <param name="Password"> Passwort </param>
        /// <param name="ErrorString"> String des Errorcodes </param>
        /// <returns> Verbindungsstatus </returns>
        [OperationContract]
        bool Connect(string URL, bool Security,string UserName,string Password, out StringBuilder ErrorString);

        /// <summary>
        /// Disconnect - Beendet die OPC` UA Verbindung
        /// </summary>
        /// <returns> Verbindungsstatus </returns>
        [OperationContract]
        bool Disconnect();

        /// <summary>
        /// AddGroup - Erstellt Die Baseklasse für Subscriptions
        /// </summary>
        /// <param name="UpdateRate"> Anfragenintervall </param>
        /// <param name="GroupHandle"> Variable mit der angelegten Gruppenreferenz</param>
        /// <returns> Erfolg </returns>
        [OperationContract]
        bool AddGroup(int UpdateRate, out int GroupHandle);

        /// <summary>
        /// AddItem - Erstellt und fügt Berechtigungen als Subscription hinzu
        /// </summary>
        /// <param name="GroupHandle"> Gruppenreferenz </param>
        /// <param name="ChannelNumber"> Kanalnummer - Beliebig(Ganzzahl) </param>
        /// <param name="ChannelCount"> Anzahl der Kanäle - Anfragetiefe </param>
        /// <param name="NodeIdStr"> Knoten der angefragt wird </param>
        /// <param name="SamplingInterval"> Aktuelles Anfrageintervall (Einzelwert)</param>
        /// <returns> Erfolg </returns>
        [OperationContract]
        bool AddItem(int GroupHandle, int ChannelNumber,int ChannelCount, string NodeIdStr, int SamplingInterval);

        /// <summary>
        /// UpdateGroup - Aktualisiert Anfragegruppen und sendet diese an den Server
        /// </summary>
        /// <param name="GroupHandle"> Gruppenreferenz</param>
        /// <param name="ErrorString"> Ausgabe eines Fehlers als String </param>
        /// <returns> Erfolg </returns>
        [OperationContract]
        bool UpdateGroup(int GroupHandle, out StringBuilder ErrorString);

        /// <summary>
        /// ReadS - Send die Aktualisierungsanfrage einmalig in alle Unterstützte Bankzeitfenster
        /// </summary>
        /// <param name="ChannelNumber"> Kanalnummern </param>
        /// <param name="Value"> Array as Objekt mit den aktuellen Wertem </param>
        /// <param name="Result"> Rückgabe des Ergebnisses ist gut/schlecht/kann nicht gelesen werden</param>
        /// <returns> Erfolg </returns>
        [OperationContract]
        bool ReadS(int[] ChannelNumber, out object[] Value, out object[] Result);

        /// <summary>
        /// ReadS_Start - Startet das Synchrone lesen, Maximale Anfragenzahl angeben
        /// </summary>
        /// <param name="Items"> Anzahl der Parallelen Abfragen für ReadS mehr erfolgt ein FAIL</param>
        /// <returns> Error </returns>
        [OperationContract]
        bool ReadS_Start(int Items);

        /// <summary>
        /// ReadS_AddRequest - Fügt zusätzliche Vorhandene Kanäle zur Abfrage
        /// </summary>
        /// <param name="Idx"> Parallele Bulk Reads Position (Gruppenreferenz)</param>
        /// <param name="Items"> Anzahl der Anfragen </param>
        /// <param name="ChannelNumber"> Kanalnummern </param>
        /// <returns> Erfolg </returns>
        [OperationContract]
        bool ReadS_AddRequest(int Idx,int Items,int[] ChannelNumber);

        /// <summary>
        /// ReadS_Read - Sendet Bulk Read Anfragen zum Server
        /// </summary>
        /// <returns> Erfolg </returns>
        [OperationContract]
        bool ReadS_Read();
        
        /// <summary>
        /// ReadS_GetResult - Bulk Read Anfrage Ergebnisse abfragen
        /// </summary>
        /// <param name="Idx"> Gruppenreferenz </param>
        /// <param name="Items"> Anzahl der Items in der Anfrage </param>
        /// <param name="Value"> Rückgabe der Werte </param>
        /// <param name="Result"> Rückgabe des Gruppenergebnisses </param>
        /// <returns> Erfolg </returns>
        [OperationContract]
        bool ReadS_GetResult(int Idx, int Items, out object[] Value, out object[] Result);

        /// <summary>
        /// WriteS - Schreibt die Kanäle die in Subslist enthalten jedoch nicht in
        /// der Anfrageliste sind in den Server, SubsList muss Schreibrechte haben!
        /// </summary>
        /// <param name="ChannelNumber"> Kanalnummern </param>
        /// <param name="Value"> Kanalwerte Array </param>
        /// <returns> Erfolg </returns>
        [OperationContract]
        bool WriteS(int[] ChannelNumber, ref object[] Value);

        /// <summary>
        /// QueryErrorCode - Rückgabe des Fehlercodes als String
        /// </summary>
        /// <param name="ErrorCode"> Fehlercode </param>
        /// <param name="ErrorText"> Fehlertext </param>
        /// <returns> Erfolg </returns>
        [OperationContract]
        bool QueryErrorCode(uint ErrorCode, out StringBuilder ErrorText);

        /// <summary>
        /// SetDebug - Bitweises Setzen des Servers Debugs
        /// </summary>
        /// <param name="Debug"> 1=Error, 2=Trace, 3=Info, 4=ErrorText (i.E. Debug=5 für Error & Text) </param>
        [OperationContract]
        void SetDebug(uint Debug);

        /// <summary>
        /// SetParameter - Setzt die NULLBAND Konstante 
        /// </summary>
        /// <param name="Parameter"> 0=Nullband </param>
        /// <param name="Value"> 1000 default </param>
        [OperationContract]
        void SetParameter(uint Parameter, uint Value);

        /// <summary>
        /// CompositeType - Parameter für die Kommunikation mit dem Server
        /// </summary>
        /// <param name="composite"> Compositype-Objekt </param>
        /// <returns> Ausgabe des Compositypes </returns>
        [OperationContract]
        CompositeType GetDataUsingDataContract(CompositeType composite);
    }
}
