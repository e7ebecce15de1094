using System;
using System.Text;

namespace CW_WCF
{
    /// <summary>
    /// CwOpc Klasse - Virtuell
    /// </summary>
    public class CwOpc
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
        public virtual bool Connect(string URL, bool Security, string UserName, string Password, out StringBuilder ErrorString)
        {
            // ErrorString is never null, even from this base, so callers can append to it or print
            // it without checking.
            ErrorString = new StringBuilder("");
            // Every base method reports failure. A derived backend must override each call it
            // supports, or that call always returns false.
            return false;
        }


        /// <summary>
        /// Disconnect - Beendet die OPC` UA Verbindung
        /// </summary>
        /// <returns> Verbindungsstatus </returns>
        public virtual bool Disconnect()
        {
            // Returns false because no connection exists without an overriding backend.
            return false;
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
        public virtual bool AddItem(int GroupHandle, int ChannelNumber, int ChannelCount, string NodeIdStr, int SamplingInterval)
        {
            return false;
        }

        /// <summary>
        /// UpdateGroup - Aktualisiert Anfragegruppen und sendet diese an den Server
        /// </summary>
        /// <param name="GroupHandle"> Gruppenreferenz</param>
        /// <param name="ErrorString"> Ausgabe eines Fehlers als String </param>
        /// <returns> Erfolg </returns>
        public virtual bool UpdateGroup(int GroupHandle, out StringBuilder ErrorString)
        {
            ErrorString = new StringBuilder("");
            return false;
        }

        /// <summary>
        /// ReadS - Send die Aktualisierungsanfrage einmalig in alle Unterstützte Bankzeitfenster
        /// </summary>
        /// <param name="ChannelNumber"> Kanalnummern </param>
        /// <param name="Value"> Array as Objekt mit den aktuellen Wertem </param>
        /// <param name="Result"> Rückgabe des Ergebnisses ist gut/schlecht/kann nicht gelesen werden</param>
        /// <returns> Erfolg </returns>
        public virtual bool ReadS(int[] ChannelNumber, out object[] Value, out object[] Result)
        {
            // The outputs are null, not empty arrays. Callers must test the return value before
            // they index Value or Result.
            Value = null;
            Result = null;
            return false;
        }

        /// <summary>
        /// ReadS_Start - Startet das Synchrone lesen, Maximale Anfragenzahl angeben
        /// </summary>
        /// <param name="Items"> Anzahl der Parallelen Abfragen für ReadS mehr erfolgt ein FAIL</param>
        /// <returns> Error </returns>
        public virtual bool ReadS_Start(int Items)
        {
            return false;
        }

        /// <summary>
        /// ReadS_AddRequest - Fügt zusätzliche Vorhandene Kanäle zur Abfrage
        /// </summary>
        /// <param name="Idx"> Parallele Bulk Reads Position (Gruppenreferenz)</param>
        /// <param name="Items"> Anzahl der Anfragen </param>
        /// <param name="ChannelNumber"> Kanalnummern </param>
        /// <returns> Erfolg </returns>
        public virtual bool ReadS_AddRequest(int Idx, int Items, int[] ChannelNumber)
        {
            return false;
        }

        /// <summary>
        /// ReadS_Read - Sendet Bulk Read Anfragen zum Server
        /// </summary>
        /// <returns> Erfolg </returns>
        public virtual bool ReadS_Read()
        {
            return false;
        }

        /// <summary>
        /// ReadS_GetResult - Bulk Read Anfrage Ergebnisse abfragen
        /// </summary>
        /// <param name="Idx"> Gruppenreferenz </param>
        /// <param name="Items"> Anzahl der Items in der Anfrage </param>
        /// <param name="Value"> Rückgabe der Werte </param>
        /// <param name="Result"> Rückgabe des Gruppenergebnisses </param>
        /// <returns> Erfolg </returns>
        public virtual bool ReadS_GetResult(int Idx, int Items, out object[] Value, out object[] Result)
        {
            // As in ReadS, the failure path gives null arrays, so the result arrays are only
            // usable when true is returned.
            Value = null;
            Result = null;
            return false;
        }

        /// <summary>
        /// WriteS - Schreibt die Kanäle die in Subslist enthalten jedoch nicht in
        /// der Anfrageliste sind in den Server, SubsList muss Schreibrechte haben!
        /// </summary>
        /// <param name="ChannelNumber"> Kanalnummern </param>
        /// <param name="Value"> Kanalwerte Array </param>
        /// <returns> Erfolg </returns>
        public virtual bool WriteS(int[] ChannelNumber, ref object[] Value)
        {
            // Value is passed by reference, so an override may replace the array, and the client
            // then receives whatever array is left here.
            return false;
        }

        /// <summary>
        /// AddGroup - Erstellt Die Baseklasse für Subscriptions
        /// </summary>
        /// <param name="UpdateRate"> Anfragenintervall </param>
        /// <param name="GroupHandle"> Variable mit der angelegten Gruppenreferenz</param>
        /// <returns> Erfolg </returns>
        public virtual bool AddGroup(int UpdateRate, out int GroupHandle)
        {
            // int.MaxValue is the "no group" handle here, the same sentinel ChannelValue uses for
            // an unassigned ChannelNumber. The value 0 could be a real handle, so it is not used
            // for this.
            GroupHandle = int.MaxValue;
            return false;
        }


        /// <summary>
        /// QueryErrorCode - Rückgabe des Fehlercodes als String
        /// </summary>
        /// <param name="ErrorCode"> Fehlercode </param>
        /// <param name="ErrorText"> Fehlertext </param>
        /// <returns> Erfolg </returns>
        public virtual bool QueryErrorCode(uint ErrorCode, out StringBuilder ErrorText)
        {
            // ErrorText is always set to an empty builder when the code is unknown, so callers
            // never receive null.
            ErrorText = new StringBuilder("");
            return false;
        }

        /// <summary>
        /// SetDebug - Bitweises Setzen des Servers Debugs
        /// </summary>
        /// <param name="Debug"> 1=Error, 2=Trace, 3=Info, 4=ErrorText (i.E. Debug=5 für Error & Text) </param>
        public virtual void SetDebug(uint Debug)
        {
        }

        /// <summary>
        /// SetParameter - Setzt die NULLBAND Konstante 
        /// </summary>
        /// <param name="Parameter"> 0=Nullband </param>
        /// <param name="Value"> 1000 default </param>
        public virtual void SetParameter(uint Parameter, uint Value)
        {
        }

        /// <summary>
        /// Called from the service whenever a session channel closes or faults. An override may
        /// therefore run twice for one session and must tolerate repeated calls.
        /// </summary>
        public virtual void ChannelError()
        {
        }

    }
   }
