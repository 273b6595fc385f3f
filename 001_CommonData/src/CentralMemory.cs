/*
 * Holds the in-memory model that the rest of the program reads and edits: devices with their job
 * states, data mirrors with their collectors, PLC channels, a nested rule set (rule parameters,
 * season programs, day programs, rule-action lists, tariff-price combinations) and an action list.
 * Most nested entries carry an EditStatus. Entries flagged ToBeRemoved stay in their dictionary,
 * and the count and free-slot methods skip or reuse them. Each getNextFree...NN method probes keys
 * made of a caller's base string plus a two-digit uppercase hex suffix from 01 up to a per-list
 * limit, and returns the first free number or -1. The Copy methods copy down through nested
 * collections, so edits to a copy's objects do not reach the original's objects.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;

namespace CommonData
{
    public class NameToTID
    {
        public string ServerID = "";
        public string TID = "";
        public string FriendlyName = "";

        /// <summary>
        /// Field-by-field copy. All three fields are strings, so the copy shares no mutable state
        /// with the source.
        /// </summary>
        public NameToTID Copy()
        {
            NameToTID nTid = new NameToTID();
            nTid.ServerID = ServerID;
            nTid.TID = TID;
            nTid.FriendlyName = FriendlyName;
            return nTid;
        }

    }

    public class TID_List
    {
        public string ID;
        /// <summary>
        /// Entries keyed by string. Copy and Append both insert copies under the same key rather
        /// than sharing the NameToTID objects.
        /// </summary>
        public Dictionary<string, NameToTID> Requests = new Dictionary<string, NameToTID>();

        public TID_List()
        {
            ID = null;
        }

        /// <summary>
        /// Deep copy. ID is assigned and each entry is copied with NameToTID.Copy under the same
        /// key, so editing the copy's entries leaves this list's entries unchanged.
        /// </summary>
        public TID_List Copy()
        {
            TID_List c = new TID_List();
            c.ID = ID;

            foreach (string key in Requests.Keys)
            {
                NameToTID nTid = Requests[key].Copy();
                c.Requests.Add(key, nTid);
            }

            return c;
        }

        /// <summary>
        /// Merges entries from result into this list. A null result adds nothing, a key already
        /// present here keeps its existing entry, and only new keys receive a copy of the other
        /// list's entry. ID is never changed. Example: this holds A and result holds A and B;
        /// afterwards this holds its own A plus a copy of B.
        /// </summary>
        public void Append(TID_List result)
        {
            if (result != null)
            {
                foreach (string key in result.Requests.Keys)
                {
                    NameToTID nTid = result.Requests[key].Copy();

                    if (Requests.ContainsKey(key) == false)
                    {
                        Requests.Add(key, nTid);
                    }
                }
            }
        }
    }

    // Parameter die in der NotificationLogReadingJob ausgelesen werden können (für Gerätetabelle)
    // Enthält auch gesetzte Flags für Jobstatus      
    public class Device : IComparer
    {
        public bool encryption;
        public bool visible;
        public bool active;
        public DateTime? LastSynchTime = null;
        public DateTime? LastHashTime = null;
        public Boolean? StateOverload = null;
        public Boolean? StateRemoveForced = null;
        public DateTime? DataMirrorCreatedTime = null; // time when DataMirror was created
        public DateTime? timestampOfRequest = null;    // time when command was sent
        public DateTime? timestampOfResponse = null;   // time when command response was received
        public object Tag;
        /// <summary>
        /// Each of the five job states starts at Idle, and ResetJobStatus returns all five to Idle
        /// together.
        /// </summary>
        public eStatus StateActivation = eStatus.Idle;
        public eStatus StateRights = eStatus.Idle;
        public eStatus StateDataMirror = eStatus.Idle;
        public eStatus StatePush = eStatus.Idle;
        public eStatus StateSwitchingRule = eStatus.Idle;
        public object GUIReference;
        public object GUIReference2;
        public object GUIReference3;
        public String AES_KEY;
        public String Username;
        public String Password;
        public String Status;
        public eMeterType MeterType;
        /// <summary>
        /// Starts at 0 and is not touched by ResetJobStatus, so it keeps its value across job
        /// resets.
        /// </summary>
        public int OnTimeoutRetries = 0;

        /// <summary>
        /// Sort key built from the device kind and the [visible, active] flags
        /// </summary>
        public string compareValue
        {
            // Builds a string sort key from a kind prefix taken from ServerId, followed by the
            // visible and active flags as bool strings. ServerId must have at least four
            // characters, including the default empty string case. Otherwise Substring(0, 4)
            // throws ArgumentOutOfRangeException.
            get
            {
                string strPosition = "";
                // The wmbus prefix needs both a 0x01 start and exactly 20 characters. A 0x01 id of
                // any other length, and any id starting with neither value, gets an empty prefix.
                if (ServerId.Substring(0, 4) == "0x01" && ServerId.Length == 20)
                {
                    strPosition += "wmbus";
                }
                else if (ServerId.Substring(0, 4) == "0x05")
                {
                    strPosition += "muc";
                }
                // Example: a ServerId starting with 0x05, with visible true and active false,
                // gives "muc-TrueFalse-True-False". The flags appear twice, once joined and once
                // separately.
                return strPosition + "-" + visible.ToString() + active.ToString() + "-"  + visible.ToString()  + "-" + active.ToString();
            }
            // The setter discards its value, so the key is always derived from the current fields.
            set
            { }
        }
        /// <summary>
        /// Compares y's key against x's, the reverse of the argument order, so a sort using this
        /// comparer gives descending key order, ignoring case. For equal prefixes, "True" ranks
        /// above "False", so visible and active devices come first. If either argument is not a
        /// Device, the pair counts as equal.
        /// </summary>
        int IComparer.Compare(Object x, Object y)
        {
            if (x is Device && y is Device)
            {
                return (new CaseInsensitiveComparer()).Compare(((Device)y).compareValue, ((Device)x).compareValue);
            }
            return 0;
        }

        /// <summary>
        /// Clears only the five job-state fields. Timestamps, counters, the nullable flags and
        /// OnTimeoutRetries keep their values.
        /// </summary>
        public void ResetJobStatus()
        {
            StateActivation = eStatus.Idle;
            StateRights = eStatus.Idle;
            StateDataMirror = eStatus.Idle;
            StatePush = eStatus.Idle;
            StateSwitchingRule = eStatus.Idle;
        }

        public enum eStatus { Idle, Working, OK, NotOK, Timeout, NotNecessary, NoAccessEntry, NoTemplateFile, TemplateFileError,
                             WorkingOnActivation, WorkingOnRights, WorkingOnDataMirror, WorkingOnPush, WorkingOnSeasonPrg};


        public enum eMeterType
        {
            Unknown, Electric, Gas, Water, HotWater, HeatMeter
        }

        public String ServerId = "";
        public String DeviceType = "";
        public String Time = "";
        public String ParentServerId = "";
        public String OperatingSecondsCounter = "";
        public String CommunicationProfile = "";
        public String InterfaceID = "";


        public string InterfaceInformation = "";
        public string BusAddress = "";
        /// <summary>
        /// Counters and bitrates start at -1 rather than 0, so an unset value differs from a real
        /// zero.
        /// </summary>
        public int NumSynchJobs = -1;
        public int NumSynchSuccesses = -1;
        public int NumSynchFails = -1;
        public int NumPushJobs = -1;
        public int NumPushSuccesses = -1;
        public int NumPushFails = -1;
        public int MaxBitrate = -1;
        public int MinBitrate = -1;
        public List<Firmware> FirmwareList = new List<Firmware>();
        public int gridIndex = -1;
        public string PushTarget = "NONE";
        public int SourceFileLineNumber = -1; // original position of device in slave list
        public int SourceFileStatusNumber = -1;


        public class Firmware
        {
            public string name = "";
            public string version = "";
            public string status = "";
        }
    }

    /// <summary>
    /// String-keyed device lookup. The class adds no members of its own to Dictionary.
    /// </summary>
    public class DeviceList : Dictionary<String, Device>
    { 
    }

    // Platzhalter zur Speicherung Name-Wert-Paaren
    public class NameValue
    {
        public String FriendlyName;
        public String Value;
    }

    // Liste der Name-Wert-Paare (Value_List)
    public class Value_List
    {
        public Dictionary<String, NameValue> Values = new Dictionary<String, NameValue>();
    }

    /// <summary>
    /// Text maps a language key to display text. ValueAndText picks one entry from it by language.
    /// </summary>
    public class MeterValueText
    {
        public String ObisId = "";
        public bool needsHexToOctConversion = false;
        public bool needsShowPeriodListProperties = false;

        public Dictionary<String, String> Text = new Dictionary<String, String>();
    }

    public class ValueAndText
    {
        public String ObisId = "";
        public String Text = "";

        public ValueAndText()
        {  
        }

        /// <summary>
        /// Takes the ObisId and the text for lang from mvt. When mvt has no text for lang, Text
        /// stays the empty string instead of throwing. mvt must not be null.
        /// </summary>
        public ValueAndText(MeterValueText mvt, String lang)
        {
            ObisId = mvt.ObisId;
            if (mvt.Text.ContainsKey(lang))
            {
                Text = mvt.Text[lang];
            }
           
        } 

        /// <summary>
        /// Returns only Text, so list and combo controls that show items through ToString display
        /// the text, not the ObisId.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

    public class MirrorPerServerID : Dictionary<String, DataMirror>
    {
        /// <summary>
        /// Deep copy. Each DataMirror is copied with its own Copy under the same key.
        /// </summary>
        public MirrorPerServerID Copy()
        {
            MirrorPerServerID m = new MirrorPerServerID();
            foreach (String key in this.Keys)
            {
                DataMirror dm = this[key].Copy();
                m.Add(key, dm);
            }
            return m;
        }
    }

    public class DataMirror
    {
        public String ServerID = "";
        public String GeraeteKlasse = "";
        public String Hersteller = "";
        public String LastStatus = "";
        public String Bitmask = "";
        public String AverageTime = "";
        public String UTC = "";
        public String BSK = "";
        public String PublicKey = "";
        public DMValue AES_Key = new DMValue();
        public DMValue UserName = new DMValue();
        public DMValue Password = new DMValue();

        /// <summary>
        /// Collectors are keyed by int. CollectorRemoveList is a second map of the same shape, and
        /// Copy copies both the same way.
        /// </summary>
        public Dictionary<int, DataCollector> Collectors = new Dictionary<int, DataCollector>();
        public Dictionary<int, DataCollector> CollectorRemoveList = new Dictionary<int, DataCollector>();
        public bool IsToolGenerated = false;
        public bool changed = false;
        public bool basicMirrordataChanged = false;
        public bool hasDeletedCollector = false;

        /// <summary>
        /// A string value paired with its own EditStatus. Copy duplicates both, so edit flags set
        /// on a copy do not change the source.
        /// </summary>
        public class DMValue
        {
            public string value = "";
            public EditStatus Status = new EditStatus();

            public DMValue Copy()
            {
                DMValue v = new DMValue();
                v.value = value;
                v.Status = Status.Copy();
                return v;
            }
        }

        /// <summary>
        /// Builds an independent copy: string fields are assigned, each DMValue and every
        /// DataCollector in both maps is copied, and the three change flags are carried over.
        /// IsToolGenerated is not assigned, so the copy always holds false there.
        /// </summary>
        public DataMirror Copy()
        {
            DataMirror dm = new DataMirror();

            // Grundlegende Mirrordaten kopieren
            dm.ServerID = ServerID;
            dm.GeraeteKlasse = GeraeteKlasse;
            dm.Hersteller = Hersteller;
            dm.LastStatus = LastStatus;
            dm.Bitmask = Bitmask;
            dm.AverageTime = AverageTime;
            dm.UTC = UTC;
            dm.BSK = BSK;
            dm.PublicKey = PublicKey;
            dm.AES_Key = AES_Key.Copy();
            dm.UserName = UserName.Copy();
            dm.Password = Password.Copy();
            dm.changed = changed;
            dm.basicMirrordataChanged = basicMirrordataChanged;
            dm.hasDeletedCollector = hasDeletedCollector;

            foreach (int key in this.Collectors.Keys)
            {
                DataCollector c = Collectors[key].Copy();

                dm.Collectors.Add(key, c);
            }

            foreach (int key in this.CollectorRemoveList.Keys)
            {
                DataCollector c = CollectorRemoveList[key].Copy();

                dm.CollectorRemoveList.Add(key, c);
            }

            return dm;
        }
    }

    public class DataCollector
    {
        public int position = -1;
        public bool active;
        public int PeriodCount;
        public int Periods;
        public String Obis_Id = "";
        public List<MeterValue> Obis_List = new List<MeterValue>();
        public bool changed = false;

        /// <summary>
        /// Copies the scalar fields and builds a new Obis_List holding a copy of each MeterValue in
        /// the same order, so neither the list nor its items are shared with the source.
        /// </summary>
        public DataCollector Copy()
        {
            DataCollector c = new DataCollector();
            c.position = position;
            c.active = active;
            c.PeriodCount = PeriodCount;
            c.Periods = Periods;
            c.Obis_Id = Obis_Id;
            c.Obis_List = new List<MeterValue>();
            foreach (MeterValue mv in Obis_List)
            {
                MeterValue mvNew = mv.Copy();
                c.Obis_List.Add(mvNew);
            }
            c.changed = changed;

            return c;
        }


    }

    public class MeterValue
    {
        public int position = -1;
        public String Obis_Id = "";

        public MeterValue Copy()
        {
            MeterValue mv = new MeterValue();
            mv.position = position;
            mv.Obis_Id = Obis_Id;

            return mv;
        }
    }

    // CommonStuff Abschnitt 70
    // PLC Kanalübersicht
    // 4 Byte breite Kanalparameter
    public class PLCChannel
    {
        /// <summary>
        /// Holds the index, three channel parameters and an EditStatus. The modulation and
        /// deviation codes are turned into display text by the two properties below.
        /// </summary>
        public int index;
        public object Tag;
        public uint modulationAlgorithm;
        public uint midFrequency;
        public uint frequencyDeviation;

        public EditStatus Status = new EditStatus();

        public String Obis_Id = "";

        /// <summary>
        /// Maps the modulation code to display text: 0 gives BFSK, 1 gives PSK, and any other code
        /// gives an empty string.
        /// </summary>
        public string plainText_modulationAlgorithm
        {
            get
            {
                switch (modulationAlgorithm)
                {
                    case 0x00:
                        {
                            return "BFSK";
                        }
                    case 0x01:
                        {
                            return "PSK";
                        }
                    default:
                        {
                            return "";
                        }
                }
            }
        }

        /// <summary>
        /// Maps the deviation code to display text: 0 gives "0.5", 1 gives "1", and any other code
        /// gives an empty string, so unknown codes show as blank.
        /// </summary>
        public string plainText_frequencyDeviation
        {
            get
            {
                switch (frequencyDeviation)
                {
                    case 0x00:
                        {
                            return "0.5";
                        }
                    case 0x01:
                        {
                            return "1";
                        }
                    default:
                        {
                            return "";
                        }
                }
            }
        }

    }

    // Liste der Kanalparameter
    public class PLCChannelList : Dictionary<String, PLCChannel>
    {
        /// <summary>
        /// Upper bound for GetNextFreeNN, so channel suffixes run from 01 to 07.
        /// </summary>
        public const int MaxLimit = 7;
        public String Attention = "";

        /// <summary>
        /// Returns the lowest number from 1 to MaxLimit whose key (obisBase plus a two-digit hex
        /// suffix) is absent, or present but flagged ToBeRemoved. Returns -1 when all seven are in
        /// use. Example: with 01 and 02 active and 03 flagged, the result is 3. A reused number
        /// still has an entry under that key, so store through the indexer, because Dictionary.Add
        /// throws on an existing key. The result is a plain int, so the caller formats it again to
        /// build the key.
        /// </summary>
        public int GetNextFreeNN(String obisBase)
        {
            int nn = -1;
            for (int i = 1; i <= MaxLimit; i++)
            {
                // X2 pads to two uppercase hex digits: i = 7 gives 07, and in the longer searches
                // i = 10 gives 0A and 254 gives FE.
                String testObisIdToBeResolved = obisBase + i.ToString("X2");
                PLCChannel channel = null;
                // TryGetValue leaves channel null when the key is missing, so the status check
                // runs only for found entries.
                Boolean bFound = this.TryGetValue(testObisIdToBeResolved, out channel);
                if (bFound == true)
                {
                    if (channel.Status.ToBeRemoved == false)
                    {
                        continue;
                    }
                    else
                    {
                        nn = i;
                        break;
                    }
                }
                else
                {    
                    nn = i;
                    break;
                }
            }
            return nn;

        }

    }

    // Bearbeitungsstatus
    public class EditStatus
    {
        /// <summary>
        /// Shared edit flags. An entry with ToBeRemoved set remains in its dictionary, and the
        /// count and free-slot methods skip it or hand its number out again.
        /// </summary>
        public bool Edited;
        public bool isNew;
        public bool ToBeRemoved;

        /// <summary>
        /// Clears all three flags at once.
        /// </summary>
        public void resetStatus()
        {
            Edited = false;
            isNew = false;
            ToBeRemoved = false;
        }

        /// <summary>
        /// Returns a separate EditStatus, so flag changes on the copy leave this one alone.
        /// </summary>
        public EditStatus Copy()
        {
            EditStatus s = new EditStatus();
            s.Edited = Edited;
            s.isNew = isNew;
            s.ToBeRemoved = ToBeRemoved;
            return s;
        }

    }

    // CommonStuff Abschnitt 104 (Regelwerk)
    public class Tag_Wochentag
    {
        public UInt32 Bitcoding;
    }

    public class Tag_FestesDatum
    {
        public UInt32 value;
        public String subtype = "2";
    }

    public class Referenzzeitpunkt
    {
        public UInt32 Bedeutung;
        public UInt32 Zeitpunkt;
    }

    public class Tag_Referenz
    {
        public int Offset;
        public Referenzzeitpunkt Referenz = new Referenzzeitpunkt();
    }

    // Aktionen
    public class RegelAktion
    {
        public int index;
        public String AktionId = "";
        public String Obis_Id = "";
        public EditStatus Status = new EditStatus();
    }
    // Regeln/Aktionen
    public class RegelUndAktionslisten
    {
        /// <summary>
        /// Upper bound for getNextFreeAktion_NN. At 16, the largest suffix probed is hex 10.
        /// </summary>
        public const int MaxListeAktionenLimit = 16;

        public int index;
        public String Regel = "";
        public Dictionary<String, RegelAktion> ListeAktionen = new Dictionary<string, RegelAktion>();
        public String Obis_Id = "";
        public EditStatus Status = new EditStatus();
        /// <summary>
        /// With ignoreStatusToBeRemoved false, counts only actions not flagged ToBeRemoved. With
        /// true, returns the full dictionary count. Example: three actions with one flagged give 2
        /// and 3 respectively.
        /// </summary>
        public int getListeAktionenCount(bool ignoreStatusToBeRemoved)
        {
            int count = 0;
            if (ignoreStatusToBeRemoved == false)
            {
                foreach (RegelAktion ra in ListeAktionen.Values)
                {
                    if (!ra.Status.ToBeRemoved)
                    {
                        count++;
                    }
                }
            }
            else
            {
                count = ListeAktionen.Count;
            }
            return count;
        }
        /// <summary>
        /// Same search as PLCChannelList.GetNextFreeNN, over ListeAktionen with suffixes 01 to 10
        /// hex (1 to 16). Returns -1 when all sixteen keys are present and unflagged.
        /// </summary>
        public int getNextFreeAktion_NN(String ObisBase)
        {
            int nn = -1;
            for (int i = 1; i <= MaxListeAktionenLimit; i++)
            {
                String testObisIdToBeResolved = ObisBase + i.ToString("X2");
                RegelAktion actionRule = null;
                Boolean bFound = this.ListeAktionen.TryGetValue(testObisIdToBeResolved, out actionRule);
                if (bFound == true)
                {
                    if (actionRule.Status.ToBeRemoved == false)
                    {
                        continue;
                    }
                    else
                    {
                        nn = i;
                        break;
                    }
                }
                else
                {    
                    nn = i;
                    break;
                }
            }
            return nn;

        }
    }
    // Tagesprogramm
    public class Tagesprogramm
    {
        /// <summary>
        /// Upper bound for getNextFreeRegelAktion_NN. 254 formats as FE, the largest two-digit
        /// suffix probed.
        /// </summary>
        public const int MaxRegelAktionLimit = 254;

        public int index;
        public Dictionary<String, RegelUndAktionslisten> ListeRegelnAktionen = new Dictionary<String, RegelUndAktionslisten>();
        public UInt32 TagesPrio;
        // Tagesdefinitionen
        public String DefinitionType = ""; // None, Tag_Wochentag, Tag_Kalender, Tag_Monat, Tag_FestesDatum, Tag_Referenz
        /// <summary>
        /// All three day-definition objects are always allocated, whatever DefinitionType holds.
        /// </summary>
        public Tag_Wochentag WochenTag = new Tag_Wochentag();
        public Tag_FestesDatum Datum = new Tag_FestesDatum();
        public Tag_Referenz Referenz = new Tag_Referenz();

        public String Obis_Id = "";
        public String Attention = ""; // Hinweis bei TagesPrio z.B.
        public EditStatus Status = new EditStatus();
        /// <summary>
        /// Same counting rule as getListeAktionenCount, applied to ListeRegelnAktionen.
        /// </summary>
        public int getRegelUndAktionslistenCount(bool ignoreStatusToBeRemoved)
        {
            int count = 0;
            if (ignoreStatusToBeRemoved == false)
            {
                foreach (RegelUndAktionslisten ruu in ListeRegelnAktionen.Values)
                {
                    if (!ruu.Status.ToBeRemoved)
                    {
                        count++;
                    }
                }
            }
            else
            {
                count = ListeRegelnAktionen.Count;
            }
            return count;
        }
        /// <summary>
        /// Free-slot search over ListeRegelnAktionen with suffixes 01 to FE (1 to 254). Returns -1
        /// when every key is present and unflagged.
        /// </summary>
        public int getNextFreeRegelAktion_NN(String ObisBase)
        {
            int nn = -1;
            for (int i = 1; i <= MaxRegelAktionLimit; i++)
            {
                String testObisIdToBeResolved = ObisBase + i.ToString("X2");
                RegelUndAktionslisten rul = null;
                Boolean bFound = this.ListeRegelnAktionen.TryGetValue(testObisIdToBeResolved, out rul);
                if (bFound == true)
                {
                    if (rul.Status.ToBeRemoved == false)
                    {
                        continue;
                    }
                    else
                    {
                        nn = i;
                        break;
                    }
                }
                else
                {
                    nn = i;
                    break;
                }
            }
            return nn;

        }


    }

    // Tarifpreiskombinationen
    public class TarifPreisKombination
    {
        public int index;
        public String Obis_Id = "";
        public EditStatus Status = new EditStatus();
        public String Tarifnummer = "";
        // Preis  CONTEXTUAL_BYTE_STRING_PARAMETER8000, zusätzlich
        //        CONTEXTUAL_INTEGER_8000, zusätzlich
        //        CONTEXTUAL_8000_LONG_UNSIGNED_LAST_ENTRY, zusätzlich
        //        CONTEXTUAL_8000_PERIOD, zusätzlich
        public PeriodEntry Preis = new PeriodEntry();
    }

    /// <summary>
    /// Holds day programs and tariff-price combinations keyed by string. The two constants cap the
    /// free-slot search for each list, at 55 hex and FE hex.
    /// </summary>
    public class SeasonProgramm
    {
        public const int MaxTagesPrgLimit = 85;
        public const int MaxTarifPreisKombiLimit = 254;

        public int index;
        public String Obis_Id = "";
        public Dictionary<String, Tagesprogramm> TagesprogrammListe = new Dictionary<String, Tagesprogramm>();
        /// <summary>
        /// Not updated automatically. It holds whatever countTagesprogrammListe last stored, and 0
        /// before the first call.
        /// </summary>
        public int tagesprogrammListeCount;
        public Dictionary<String, TarifPreisKombination> TarifPreisListe = new Dictionary<String, TarifPreisKombination>();

        /// <summary>
        /// Like tagesprogrammListeCount, this changes only when countTarifPreisListe runs.
        /// </summary>
        public int tarifPreisListeCount;
        public UInt32 Startzeitpunkt;
        public bool Einzelaktion;

        public String Attention = "";
        public EditStatus Status = new EditStatus();

        /// <summary>
        /// Recounts into tagesprogrammListeCount, leaving out entries flagged ToBeRemoved. Call it
        /// after changing the list or its flags and before reading the field.
        /// </summary>
        public void countTagesprogrammListe()
        {
            tagesprogrammListeCount = 0;
            foreach (Tagesprogramm tp in this.TagesprogrammListe.Values)
            {
                if (!tp.Status.ToBeRemoved)
                {
                    tagesprogrammListeCount++;
                }
            }
        }

        /// <summary>
        /// Recounts into tarifPreisListeCount with the same rule, skipping flagged combinations.
        /// </summary>
        public void countTarifPreisListe()
        {
            tarifPreisListeCount = 0;
            foreach (TarifPreisKombination tp in this.TarifPreisListe.Values)
            {
                if (!tp.Status.ToBeRemoved)
                {
                    tarifPreisListeCount++;
                }
            }
        }
        /// <summary>
        /// Free-slot search over TagesprogrammListe with suffixes 01 to 55 hex (1 to 85).
        /// </summary>
        public int getNextFreeTagesprogramm_NN(String ObisBase)
        {
            int nn = -1;
            for (int i = 1; i <= MaxTagesPrgLimit; i++)
            {
                String testObisIdToBeResolved = ObisBase + i.ToString("X2");
                Tagesprogramm tp = null;
                Boolean bFound = this.TagesprogrammListe.TryGetValue(testObisIdToBeResolved, out tp);
                if (bFound == true)
                {
                    if (tp.Status.ToBeRemoved == false)
                    {
                        continue;
                    }
                    else
                    {
                        nn = i;
                        break;
                    }
                }
                else
                {    
                    nn = i;
                    break;
                }
            }
            return nn;

        }

        /// <summary>
        /// Free-slot search over TarifPreisListe with suffixes 01 to FE (1 to 254).
        /// </summary>
        public int getNextFreeTarifPreisKombination_NN(String ObisBase)
        {
            int nn = -1;
            for (int i = 1; i <= MaxTarifPreisKombiLimit; i++)
            {
                String testObisIdToBeResolved = ObisBase + i.ToString("X2");
                TarifPreisKombination tpc = null;
                Boolean bFound = this.TarifPreisListe.TryGetValue(testObisIdToBeResolved, out tpc);
                if (bFound == true)
                {
                    if (tpc.Status.ToBeRemoved == false)
                    {
                        continue;
                    }
                    else
                    {
                        nn = i;
                        break;
                    }                
                }
                else
                {   
                    nn = i;
                    break;
                }
            }
            return nn;

        }
    }

    public class RuleSetServerId
    {
        public int index;
        public String ServerId = "";
        public String Obis_Id = "";
        public String Attention = "";
        public EditStatus Status = new EditStatus();
    }


    public class RuleParameters
    {
        /// <summary>
        /// Limits for the two searches below: 32 formats as 20 and 85 as 55, the highest suffixes
        /// each probes.
        /// </summary>
        public const int MaxServerIdLimit = 32;
        public const int MaxSeasonPrgLimit = 85;

        public int index;
        public String Obis_Id = "";
        public String Attention = "";
        public EditStatus Status = new EditStatus();
        public String Freitext = "";
        public Dictionary<String,RuleSetServerId> ServerIdList = new Dictionary<string, RuleSetServerId>();
        public Dictionary<String, SeasonProgramm> SeasonProgList = new Dictionary<string, SeasonProgramm>();

        /// <summary>
        /// Free-slot search over ServerIdList. Flagged entries are reused, and -1 means all 32 are
        /// taken.
        /// </summary>
        public int getNextFreeServerId_NN(String ObisBase)
        {
            int nn = -1;
            for (int i = 1; i <= MaxServerIdLimit; i++)
            {
                String testObisIdToBeResolved = ObisBase + i.ToString("X2");
                RuleSetServerId sid = null;
                Boolean bFound = this.ServerIdList.TryGetValue(testObisIdToBeResolved, out sid);
                if (bFound == true)
                {
                    if (sid.Status.ToBeRemoved == false)
                    {
                        continue;
                    }
                    else
                    {
                        nn = i;
                        break;
                    }
                }
                else
                {
                    nn = i;
                    break;
                }
            }
            return nn;

        }

        /// <summary>
        /// Free-slot search over SeasonProgList. Flagged entries are reused, and -1 means all 85
        /// are taken.
        /// </summary>
        public int getNextFreeSeasonProg_NN(String ObisBase)
        {
            int nn = -1;
            for (int i = 1; i <= MaxSeasonPrgLimit; i++)
            {
                String testObisIdToBeResolved = ObisBase + i.ToString("X2");
                SeasonProgramm sp = null;
                Boolean bFound = this.SeasonProgList.TryGetValue(testObisIdToBeResolved, out sp);
                if (bFound == true)
                {
                    if (sp.Status.ToBeRemoved == false)
                    {
                        continue;
                    }
                    else
                    {
                        nn = i;
                        break;
                    }
                }
                else
                {
                    nn = i;
                    break;
                }
            }
            return nn;

        }

    }

    public class RuleList : Dictionary<String, RuleParameters>
    {
        public const int MaxRuleParametersLimit = 254;
        public String Attention = "";

        /// <summary>
        /// Free-slot search over this dictionary's own keys, suffixes 01 to FE. Reused numbers
        /// still have an entry, so write through the indexer.
        /// </summary>
        public int getNextFreeNN(String ObisBase)
        {
            int nn = -1;
            for (int i = 1; i <= MaxRuleParametersLimit; i++)
            {
                String testObisIdToBeResolved = ObisBase + i.ToString("X2");
                RuleParameters rp = null;
                Boolean bFound = this.TryGetValue(testObisIdToBeResolved, out rp);
                if (bFound == true)
                {
                    if (rp.Status.ToBeRemoved == false)
                    {
                        continue;
                    }
                    else
                    {
                        nn = i;
                        break;
                    }
                }
                else
                {
                    nn = i;
                    break;
                }
            }
            return nn;

        }

    }

    public class ActionRegisterIntern
    {
    }

    public class ActionRegisterExtern
    {
        public String Name = "";
        public UInt32 RetriggerPeriod;
        public String ServerId;
        public UInt32 TarifInformation;
    }

    public class ActionRegisterEDL40
    {
        public String NameTotalReg = "";
        public String NameTarifReg = "";
        public String ServerId = "";
    }

    /// <summary>
    /// All three register variants are always allocated. RegType is stored as a plain string
    /// alongside them.
    /// </summary>
    public class ActionRegisterOnOff
    {
        public String RegType = "";

        public ActionRegisterIntern RegisterIntern = new ActionRegisterIntern();
        
        public ActionRegisterExtern RegisterExtern = new ActionRegisterExtern();
        
        public ActionRegisterEDL40 RegisterEDL40 = new ActionRegisterEDL40();
    }

    public class ActionProperty
    {
        public int index;
        public String Obis_Id = "";
        public EditStatus Status = new EditStatus();
        public String ActionType = "";

        public ActionRegisterOnOff RegisterOnOff = new ActionRegisterOnOff();

        public object Tag;
        
    }

    public class ActionList : Dictionary<String, ActionProperty>
    {
        public const int MaxActionProLimit = 254;
        public String Attention = "";

        /// <summary>
        /// Free-slot search over this dictionary's own keys with suffixes 01 to FE. Returns -1 when
        /// all 254 keys are present and unflagged.
        /// </summary>
        public int getNextFreeNN(String ObisBase)
        {
            int nn = -1;
            for (int i = 1; i <= MaxActionProLimit; i++)
            {
                String testObisIdToBeResolved = ObisBase + i.ToString("X2");
                ActionProperty ap = null;
                Boolean bFound = this.TryGetValue(testObisIdToBeResolved, out ap);
                if (bFound == true)
                {
                    if (ap.Status.ToBeRemoved == false)
                    {
                        continue;
                    }
                    else
                    {
                        nn = i;
                        break;
                    }
                }
                else
                {    
                    nn = i;
                    break;
                }
            }
            return nn;

        }
    }
}
