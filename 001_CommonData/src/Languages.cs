/*
 * Supplies German and English texts for file dialogs, connection notices, job states, device
 * response codes, meter types and register codes. The texts are chosen by one shared static
 * language setting. SwitchGlobalLanguage is the entry point for a change: it filters repeat calls
 * and normalises the id. It then lets setGlobalLanguage update the setting and raise the culture
 * event, stores the id in CommonResources, and finally raises the switch event. Each text method
 * reads the setting when it is called, so a string fetched earlier keeps its old language. For a
 * language other than German or English, most methods return null.
 */
using System;

namespace CommonData
{
    /// <summary>
    /// Every field, event and method here is static, so the language setting and the event
    /// subscribers are shared by every caller in the process.
    /// </summary>
    public class Languages
    {
        #region Variables

        /// <summary>
        /// The integer values are fixed: German 0, English 1, unknown 2. The text methods test only
        /// for German and English (registerOnOffType tests only for German). Unknown, or any other
        /// value cast to this type, therefore gets the fallback described at each method.
        /// </summary>
        public enum eLanguages : int
        {
            German = 0,
            English,
            unknown
        }

        /// <summary>
        /// Shared setting read by the text methods at call time; it starts as German. Assigning it
        /// directly changes the texts but raises no event and leaves
        /// CommonResources.CurrentLanguageID as it was, unlike going through SwitchGlobalLanguage.
        /// </summary>
        public static eLanguages language = eLanguages.German;

        #endregion

        #region public constants

        /// <summary>
        /// These long names are the only values setGlobalLanguage reacts to. SwitchGlobalLanguage
        /// also accepts them and turns them into the short ids below.
        /// </summary>
        public const String Deutsch = "Deutsch";
        public const String English = "English";
        /// <summary>
        /// Short ids are what SwitchGlobalLanguage stores in CommonResources.CurrentLanguageID and
        /// passes to its event whenever the input matched either spelling of a language.
        /// </summary>
        public const String DE = "DE";
        public const String EN = "EN";

        #endregion

        #region Public Event/Delegate

        /// <summary>
        /// Switch subscribers receive the id after normalisation: DE or EN for a recognised input,
        /// or the raw string for anything else.
        /// </summary>
        public delegate void OnSwitchGlobalLanguageDelegate(String languageId);

        /// <summary>
        /// Culture subscribers receive a neutral culture, built fresh from "de" or "en" on each
        /// call of setGlobalLanguage that matches a language.
        /// </summary>
        public delegate void OnSetGlobalLanguageDelegate(System.Globalization.CultureInfo cultureInfo);

        /// <summary>
        /// Raised by setGlobalLanguage after the language field is updated, so a handler that calls
        /// a text method already gets the new language. Because the event is static, it keeps its
        /// handlers referenced until they unsubscribe.
        /// </summary>
        public static event OnSetGlobalLanguageDelegate delONSetGlobalLanguage;

        /// <summary>
        /// Raised last in SwitchGlobalLanguage, after CommonResources.CurrentLanguageID already
        /// holds the new id.
        /// </summary>
        public static event OnSwitchGlobalLanguageDelegate onSwitchGlobalLanguageDelegate;

        #endregion

        #region Methods

        /// <summary>
        /// Last id passed to SwitchGlobalLanguage, kept exactly as the caller spelled it before
        /// normalisation; null until the first call. Because the raw form is kept, "Deutsch"
        /// followed by "DE" counts as a change and runs the whole switch again, even though the
        /// language stays German.
        /// </summary>
        private static String prevLanguageId = null;

        /// <summary>
        /// Performs a full language change in a fixed order: the language field and culture event
        /// first, then the shared id in CommonResources, then the switch event.
        /// </summary>
        public static void SwitchGlobalLanguage(String languageId)
        {
            // The body runs when the previous id is still null, or when both ids are non-null and
            // differ. A repeated id is skipped, and so is a null that follows a non-null id.
            // Example: calls "EN", "EN", "DE" run the body twice. A first call with null runs the
            // body and leaves prevLanguageId null, so the next call runs too.
            if ((prevLanguageId != null && languageId != null && prevLanguageId != languageId) || prevLanguageId == null)
            {
                // Stored before the input is normalised below, so the next call is compared
                // against the caller's original spelling, not against DE or EN.
                prevLanguageId = languageId;

                // Either spelling selects German. The local id is rewritten to the short form for
                // CommonResources and the event, while setGlobalLanguage receives the long form,
                // because that is the only form it matches.
                if (languageId == DE || languageId == Deutsch)
                {
                    languageId = DE;
                    // Runs before the CommonResources assignment, so culture handlers still see
                    // the previous CurrentLanguageID while they execute.
                    setGlobalLanguage(Deutsch);
                }
                else if (languageId == EN || languageId == English)
                {
                    languageId = EN;
                    setGlobalLanguage(English);
                }

                // An id that matches neither language reaches this line unchanged and is stored
                // and passed to the event, while the language field keeps its old value. Example:
                // "FR" leaves the texts in the previous language but sets CurrentLanguageID to
                // "FR".
                CommonResources.CurrentLanguageID = languageId;

                // The null check skips the call when no handler is subscribed, because invoking an
                // event with no handlers would throw a NullReferenceException.
                if (onSwitchGlobalLanguageDelegate != null) onSwitchGlobalLanguageDelegate(languageId);
            }
        }

        /// <summary>
        /// Sets the global language.
        /// </summary>
        public static void setGlobalLanguage(String language)
        {
            // Only the exact long names match, because string case labels compare ordinally and
            // are case-sensitive. "DE", "deutsch" or null fall into the default case, which
            // changes nothing and raises no event.
            switch (language)
            {
                case Languages.Deutsch:

                    // Assigned before the event is raised, so handlers already read the new value.
                    Languages.language = eLanguages.German;

                    if (delONSetGlobalLanguage != null)
                        delONSetGlobalLanguage(new System.Globalization.CultureInfo("de"));

                    break;

                case Languages.English:

                    Languages.language = eLanguages.English;
                    
                    // The culture object is created only when a handler exists, so no CultureInfo
                    // is built when there are no subscribers.
                    if (delONSetGlobalLanguage != null)
                        delONSetGlobalLanguage(new System.Globalization.CultureInfo("en"));

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns pipe-separated pairs of label and pattern: CSV first, then text files, then all
        /// files. Only the labels differ between languages; the patterns are the same.
        /// </summary>
        public static String FileDialogFilterCSV()
        {
            // This null start value is what callers receive for an unrecognised language, since
            // the default case leaves it untouched. Most text methods below follow the same
            // pattern.
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Comma-Separated Values (.csv)|*.csv|Textdatei (.txt)|*.txt|Alle Dateien (*.*)|*.*";
                    break;
                case eLanguages.English:
                    xRetStr = "Comma-Separated Values (.csv)|*.csv|Textfile (.txt)|*.txt|All files (*.*)|*.*";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Same layout as the CSV filter: a .tgz pair followed by an all-files pair.
        /// </summary>
        public static String FileDialogFilterTGZ()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Tape ARchive-GZIP (.tgz)|*.tgz|Alle Dateien (*.*)|*.*";
                    break;
                case eLanguages.English:
                    xRetStr = "Tape ARchive-GZIP (.tgz)|*.tgz|All files (*.*)|*.*";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Two pairs: .xml files, then all files.
        /// </summary>
        public static String FileDialogFilterXML()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Extensible Markup Language (.xml)|*.xml|Alle Dateien (*.*)|*.*";
                    break;
                case eLanguages.English:
                    xRetStr = "Extensible Markup Language (.xml)|*.xml|All files (*.*)|*.*";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Title text for a save dialog. The open-dialog title follows in the next method, with the
        /// same null fallback.
        /// </summary>
        public static String FileDialogTitle_Save()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Bitte Speicherort auswaehlen";
                    break;
                case eLanguages.English:
                    xRetStr = "Please select a location";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        public static String FileDialogTitle_Open()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Bitte Datei auswaehlen";
                    break;
                case eLanguages.English:
                    xRetStr = "Please select a file";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// The flag adds the initialised prefix and the DC qualifier together, never one without
        /// the other. Example in German: false gives "Keine Parameterdaten verfuegbar", and true
        /// gives "Initialisiert. Keine Parameterdaten fuer DC verfuegbar".
        /// noticeDeviceJobState(eStatusId) reuses this method for its NoParameterData and
        /// NoParameterDataForDC cases.
        /// </summary>
        public static String FileExportNoParData(Boolean differFromMUCDC)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = (differFromMUCDC ? "Initialisiert. " : "") + "Keine Parameterdaten" + (differFromMUCDC ? " fuer DC" : "") + " verfuegbar";
                    break;
                case eLanguages.English:
                    xRetStr = (differFromMUCDC ? "Initialised. " : "") + "No parameter data" + (differFromMUCDC ? " for DC" : "") + " avaiable";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Returns a bare base name with no extension.
        /// </summary>
        public static String FileDialogFilename()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "MUCCollectConfig_Ergebnis";
                    break;
                case eLanguages.English:
                    xRetStr = "MUCCollectConfig_Result";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        public static String Info(String version)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "MUC Sammel Konfigurationswerkzeug\n\n© 2010 Contoso AG\n\nVersion: " + version;
                    break;
                case eLanguages.English:
                    xRetStr = "MUC Collect Configuration Tool\n\n© 2010 Contoso Inc.\n\nVersion: " + version;
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// isResume selects the resume label. The start label is the same word in both languages.
        /// </summary>
        public static String StartButtonText(Boolean isResume)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    if (isResume)
                    {
                        xRetStr = "Fortsetzen";
                    }
                    else
                    {
                        xRetStr = "Start";
                    }
                    break;
                case eLanguages.English:
                    if (isResume)
                    {
                        xRetStr = "Resume";
                    }
                    else
                    {
                        xRetStr = "Start";
                    }
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// isRelease true reports a resumed process; false reports a paused one.
        /// </summary>
        public static String noticePausedReleased(Boolean isRelease)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    if (isRelease)
                    {
                        xRetStr = "Prozess fortgesetzt.";
                    }
                    else
                    {
                        xRetStr = "Prozess angehalten.";
                    }
                    break;
                case eLanguages.English:
                    if (isRelease)
                    {
                        xRetStr = "Process resumed.";
                    }
                    else
                    {
                        xRetStr = "Process paused.";
                    }
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// The address is quoted only when it is non-null and non-empty; otherwise the sentence
        /// ends without it. Example in German: "M1" gives Stelle Verbindung zum IPT- Master auf
        /// "M1" her..., while null or "" gives Stelle Verbindung zum IPT- Master her...
        /// </summary>
        public static String noticeIPTMasterConnect(String iptMasterIP)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Stelle Verbindung zum IPT- Master" + (iptMasterIP != null && iptMasterIP.Length > 0 ? " auf \"" + iptMasterIP + "\" her..." : " her...");
                    break;
                case eLanguages.English:
                    xRetStr = "Conneting to the IPT- Master" + (iptMasterIP != null && iptMasterIP.Length > 0 ? " on \"" + iptMasterIP + "\"..." : "...");
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Modem counterpart of the connect notice above. It takes no address, so the text is fixed
        /// per language.
        /// </summary>
        public static String noticeCSDConnect()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Stelle Verbindung zum Modem her...";
                    break;
                case eLanguages.English:
                    xRetStr = "Conneting to the modem...";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// When success is false, the negation is inserted, so the German text reads "Verbindung
        /// zum IPT- Master wurde nicht hergestellt."; when true, the negation is left out.
        /// </summary>
        public static String noticeIPTMasterConnected(Boolean success)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Verbindung zum IPT- Master wurde" + (success ? "" : " nicht") + " hergestellt.";
                    break;
                case eLanguages.English:
                    xRetStr = "The connection to the IPT- Master is" + (success ? "" : " not") + " established.";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Uses the same negation scheme as the IPT- Master variant, applied to the modem link.
        /// </summary>
        public static String noticeCSDConnected(Boolean success)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Modem-Verbindung wurde" + (success ? "" : " nicht") + " hergestellt.";
                    break;
                case eLanguages.English:
                    xRetStr = "The modem connection is" + (success ? "" : " not") + " established.";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Handles the address as noticeIPTMasterConnect does: quoted when non-empty, otherwise the
        /// text ends directly in three dots.
        /// </summary>
        public static String noticeIPTMasterDisconnect(String iptMasterIP)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Schliesse Verbindung zum IPT- Master" + (iptMasterIP != null && iptMasterIP.Length > 0 ? " auf \"" + iptMasterIP + "\"..." : "...");
                    break;
                case eLanguages.English:
                    xRetStr = "Disconneting from the IPT- Master" + (iptMasterIP != null && iptMasterIP.Length > 0 ? " on \"" + iptMasterIP + "\"..." : "...");
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Fixed modem disconnect text with no address.
        /// </summary>
        public static String noticeCSDDisconnect()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Schliesse Modem-Verbindung...";
                    break;
                case eLanguages.English:
                    xRetStr = "Disconneting the modem connection...";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Worded as an interruption that has already happened, unlike the in-progress disconnect
        /// text above. The address is inserted under the same non-null, non-empty rule.
        /// </summary>
        public static String noticeIPTMasterDisconnectBySocket(String iptMasterIP)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Die Verbindung zum IPT- Master" + (iptMasterIP != null && iptMasterIP.Length > 0 ? " auf \"" + iptMasterIP + "\" " : "") + " wurde unterbrochen.";
                    break;
                case eLanguages.English:
                    xRetStr = "The line to the IPT- Master" + (iptMasterIP != null && iptMasterIP.Length > 0 ? " on \"" + iptMasterIP + "\"" : "") + " has been disconnected.";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Past-tense modem counterpart of the text above, with no address.
        /// </summary>
        public static String noticeCSDDisconnectBySocket()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    xRetStr = "Die Modem-Verbindung wurde unterbrochen.";
                    break;
                case eLanguages.English:
                    xRetStr = "The modem connection has been disconnected.";
                    break;
                default:
                    break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Passes the shared language field on to the overload below. A caller that needs a fixed
        /// language can call that overload directly.
        /// </summary>
        public static String noticeDeviceJobAttentionResponseNo(ulong attentionResponseNo) { return noticeDeviceJobAttentionResponseNo(attentionResponseNo,language); }

        /// <summary>
        /// The parameter named language hides the static field inside this method, so the texts
        /// follow the argument and not the global setting. The outer switch picks the code and the
        /// inner switch picks the language. A code that is not listed falls to default and gets the
        /// unknown-response text. A language other than German or English returns null, even for a
        /// listed code.
        /// </summary>
        public static String noticeDeviceJobAttentionResponseNo(ulong attentionResponseNo,eLanguages language)
        {
            String xRetStr = null;
            // Codes are compared as whole 64-bit values, so only an exact match reaches a case.
            switch (attentionResponseNo)
            {
                // This code has the same text in both languages.
                case 0x8181C7C7FD00: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Login OK"; break;
                        case eLanguages.English: xRetStr = "Login OK"; break;
                        default: break;
                    } break;

                // This code and the next carry texts for the start and end of a range, but only
                // these two exact values match them. A code between them that is not listed below
                // still reaches the default case.
                case 0x8181C7C7E000: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Beginn applikationsspezifischer Fehlernummern!"; break;
                        case eLanguages.English: xRetStr = "Begin of specific application failure no!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FCFF: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Ende applikationsspezifischer Fehlernummern!"; break;
                        case eLanguages.English: xRetStr = "End of specific application failure no!"; break;
                        default: break;
                    } break;

                // From this case up to the one ending in FE14, the codes step up by one, each with
                // its own message.
                case 0x8181C7C7FE01: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Unbekannter SML-Bezeichner!"; break;
                        case eLanguages.English: xRetStr = "Unknow SML-Identifier!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE02: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Unzureichende Authentifizierung!"; break;
                        case eLanguages.English: xRetStr = "Insufficient authentication!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE03: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Zieladresse (serverId) nicht verfuegbar!"; break;
                        case eLanguages.English: xRetStr = "Targetadress (serverId) not available!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE04: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Auftrag (reqFileId) nicht verfuegbar!"; break;
                        case eLanguages.English: xRetStr = "Task (reqFileId) not available!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE05: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Ein oder mehrere Zielattribut(e) nicht zu beschreiben!"; break;
                        case eLanguages.English: xRetStr = "At least one target attribut is not writable!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE06: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Ein oder mehrere Zielattribut(e) nicht zu lesen!"; break;
                        case eLanguages.English: xRetStr = "At least one target attribut is not readable!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE07: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Kommunikation mit Messstelle gestoert!"; break;
                        case eLanguages.English: xRetStr = "Communication to measuring point is \tdisturbed!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE08: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Rohdaten nicht zu interpretieren!"; break;
                        case eLanguages.English: xRetStr = "Rawdata not interpretable!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE09: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Gelieferter Wert ausserhalb des zulaessigen Wertebereichs!"; break;
                        case eLanguages.English: xRetStr = "Value is out of range!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE0A: switch (language)
                    {
                        case eLanguages.German: xRetStr = "TreePath zeigt eventuell auf ein nicht vorhandenes Element!"; break;
                        case eLanguages.English: xRetStr = "TreePath points to an inexistent element!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE0B: switch (language)
                    {
                        // As in every case here, the text says only what the code means; this
                        // method performs no checksum check itself.
                        case eLanguages.German: xRetStr = "Pruefsumme fehlerhaft!"; break;
                        case eLanguages.English: xRetStr = "Checksume is not correct!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE0C: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Broadcast nicht unterstuetzt!"; break;
                        case eLanguages.English: xRetStr = "Broadcast is not supported!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE0D: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Unerwartete SML-Nachricht (z.B. SML-Datei ohne ein Open-Request)!"; break;
                        case eLanguages.English: xRetStr = "unexpected SML-Message (e.g. SML-File without Open-Request)!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE0E: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Unbekanntes Objekt im Lastgang!"; break;
                        case eLanguages.English: xRetStr = "Unknow metering-objekt!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE0F: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Nicht unterstuetzter Datentyp (SetProcPar.Req)!"; break;
                        case eLanguages.English: xRetStr = "Not supported data type (SetProcPar.Req)!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE10: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Optionales Element nicht unterstuetzt (SML als OPTIONAL)!"; break;
                        case eLanguages.English: xRetStr = "Optional element is not supported (SML OPTIONAL)!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE11: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Angefragtes Profil hat keinen einzigen Eintrag!"; break;
                        case eLanguages.English: xRetStr = "Demanded profil has no entry!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE12: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Bei Profilanfragen: Endegrenze liegt vor Beginngrenze!"; break;
                        case eLanguages.English: xRetStr = "On profil demand: endlimit is ahead beginlimit!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE13: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Bei Profilanfragen: Im angefragten Bereich liegen keine Eintraege vor!"; break;
                        case eLanguages.English: xRetStr = "On profil demand: no entries!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE14: switch (language)
                    {
                        case eLanguages.German: xRetStr = "SML-Datei wurde ohne SML-Close beendet!"; break;
                        case eLanguages.English: xRetStr = "SML-File is closed without SML-Close!"; break;
                        default: break;
                    } break;

                // Listed after the FE group, but the position has no effect because every case
                // label is distinct.
                case 0x8181C7C7FD01: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Auftrag wird spaeter ausgefuehrt!"; break;
                        case eLanguages.English: xRetStr = "Task will be executed later!"; break;
                        default: break;
                    } break;

                // Generic failure text for this specific code. It is separate from the default
                // branch, which handles codes not listed at all.
                case 0x8181C7C7FE00: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Attentionresp: Nicht zuordenbarer Fehler!"; break;
                        case eLanguages.English: xRetStr = "Attentionresp: No classifiable failure!"; break;
                        default: break;
                    } break;

                // The cases from here up to the one ending in FE2A carry the texts for user
                // accounts, sessions and passwords.
                case 0x8181C7C7FE20: switch (language)
                    {
                        // German texts in this group use umlaut characters where earlier texts
                        // spell them out, so the source file must be saved in an encoding that
                        // keeps these characters.
                        case eLanguages.German: xRetStr = "Benutzer-Konto ungültig!"; break;
                        case eLanguages.English: xRetStr = "Invalid user account!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE21: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Benutzer-Konto nicht gefunden!"; break;
                        case eLanguages.English: xRetStr = "User account not found!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE22: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Ungültige Schnittstelle"; break;
                        case eLanguages.English: xRetStr = "Invalid interface!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE23: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Ungültiges Session-Key"; break;
                        case eLanguages.English: xRetStr = "Invalid session key!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE24: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Ungültiges Session!"; break;
                        case eLanguages.English: xRetStr = "Invalid session!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE25: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Benutzer bereits eingeloggt!"; break;
                        case eLanguages.English: xRetStr = "User already loged in!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE26: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Passwort abgelaufen!"; break;
                        case eLanguages.English: xRetStr = "Password expired!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE27: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Sie sind nicht eingeloggt!"; break;
                        case eLanguages.English: xRetStr = "Your are not loged in!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE28: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Passwort ist zu kurz!"; break;
                        case eLanguages.English: xRetStr = "Insufficiant password length!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE29: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Unzureichende Password-Komplexität!"; break;
                        case eLanguages.English: xRetStr = "Insufficiant password complexity!"; break;
                        default: break;
                    } break;

                case 0x8181C7C7FE2A: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Wiederverwendung des alten Passworts ist nicht erlaubt!"; break;
                        case eLanguages.English: xRetStr = "Password reuse is not allowed!"; break;
                        default: break;
                    } break;

                // Reached by every code not listed above. It still returns null for an
                // unrecognised language.
                default: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Unbekannte Attentionresp!"; break;
                        case eLanguages.English: xRetStr = "Unknown Attentionresp!"; break;
                        default: break;
                    } break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Maps a per-device job state to a short label. The compiler chooses between this overload
        /// and the eStatusId one by the argument's type. There is no default case, so a status not
        /// listed here returns null.
        /// </summary>
        public static String noticeDeviceJobState(DeviceStatusId status)
        {
            String xRetStr = null;
            switch (status)
            {
                case DeviceStatusId.Idle:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Leerlauf"; break;
                        case eLanguages.English: xRetStr = "Idle"; break;
                        default: break;
                    } break;

                case DeviceStatusId.Initialized:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Initialisiert"; break;
                        case eLanguages.English: xRetStr = "Initialised"; break;
                        default: break;
                    } break;

                // The trailing dots mark a state that is still in progress, unlike the final
                // states listed after it.
                case DeviceStatusId.WaitingForRsp:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Warte auf Antworten..."; break;
                        case eLanguages.English: xRetStr = "Waiting for rsp..."; break;
                        default: break;
                    } break;

                case DeviceStatusId.Done:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Job abgeschlossen"; break;
                        case eLanguages.English: xRetStr = "Job completed"; break;
                        default: break;
                    } break;

                case DeviceStatusId.NoConnection:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Keine Verbindung"; break;
                        case eLanguages.English: xRetStr = "No Connection"; break;
                        default: break;
                    } break;

                case DeviceStatusId.ConnectionLost:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Verbindung unterbrochen"; break;
                        case eLanguages.English: xRetStr = "Connection lost"; break;
                        default: break;
                    } break;

                case DeviceStatusId.LoginRejected:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Zugang verweigert"; break;
                        case eLanguages.English: xRetStr = "Login rejected"; break;
                        default: break;
                    } break;

                case DeviceStatusId.Processing:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "In Bearbeitung"; break;
                        case eLanguages.English: xRetStr = "Processing"; break;
                        default: break;
                    } break;

                // The abort label here includes its reason; the plain abort case below does not.
                case DeviceStatusId.ResponseTimeout:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Abbruch: Antwortzeit ueberschritten"; break;
                        case eLanguages.English: xRetStr = "Abort: Response timeout"; break;
                        default: break;
                    } break;

                // Plain abort label, without the response-time reason given for ResponseTimeout
                // above.
                case DeviceStatusId.Abbort: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Abbruch"; break;
                        case eLanguages.English: xRetStr = "Abort"; break;
                        default: break;
                    } break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Maps overall process states to labels; many of the error texts end in an exclamation
        /// mark. Two cases delegate to FileExportNoParData. As with the device overload there is no
        /// default case, so an unlisted id returns null.
        /// </summary>
        public static String noticeDeviceJobState(eStatusId id)
        {
            String xRetStr = null;
            switch (id)
            {
                case eStatusId.NoLoginData: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Keine Zugangsdaten verfuegbar!"; break;
                        case eLanguages.English: xRetStr = "No access data available!"; break;
                        default: break;
                    } break;

                // Passing false leaves out the initialised prefix and the DC qualifier; the DC
                // case on the next line passes true and gets both.
                case eStatusId.NoParameterData: xRetStr = FileExportNoParData(false); break;

                case eStatusId.NoParameterDataForDC: xRetStr = FileExportNoParData(true); break;

                case eStatusId.Initialized: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Initialisiert"; break;
                        case eLanguages.English: xRetStr = "Initialised"; break;
                        default: break;
                    } break;

                // For this id the German text says parameterising, while the English text says
                // processing.
                case eStatusId.Processing: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Parametriere..."; break;
                        case eLanguages.English: xRetStr = "Processing..."; break;
                        default: break;
                    } break;

                case eStatusId.Reading: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Lese aus..."; break;
                        case eLanguages.English: xRetStr = "Reading out..."; break;
                        default: break;
                    } break;

                // Note that this label is for ProcessingCollectPLCs; the MUC-PLC label is under
                // ProcessingMUCPLCs further down.
                case eStatusId.ProcessingCollectPLCs: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Lese Geräteliste aus..."; break;
                        case eLanguages.English: xRetStr = "Reading device list..."; break;
                        default: break;
                    } break;

                case eStatusId.ProcessingDC: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Parametriere MUC-DC..."; break;
                        case eLanguages.English: xRetStr = "Processing MUC-DC..."; break;
                        default: break;
                    } break;

                case eStatusId.ReadingDC: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Lese MUC-DC aus..."; break;
                        case eLanguages.English: xRetStr = "Reading out MUC-DC..."; break;
                        default: break;
                    } break;

                case eStatusId.ProcessCompleted: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Bearbeitung abgeschlossen."; break;
                        case eLanguages.English: xRetStr = "Process completed."; break;
                        default: break;
                    } break;

                case eStatusId.NotAllProcessCompleted: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Nicht alle Teile abgeschlossen!"; break;
                        case eLanguages.English: xRetStr = "Not all part completed!"; break;
                        default: break;
                    } break;

                case eStatusId.AttentionFalse: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Aktion nicht erfolgreich!"; break;
                        case eLanguages.English: xRetStr = "Action not successful!"; break;
                        default: break;
                    } break;

                case eStatusId.NoConnection: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Keine Verbindung!"; break;
                        case eLanguages.English: xRetStr = "No Connection!"; break;
                        default: break;
                    } break;

                case eStatusId.ConnectionLost: switch (language)
                    {
                        case eLanguages.German: xRetStr = "Verbindung unterbrochen!"; break;
                        case eLanguages.English: xRetStr = "Connection lost!"; break;
                        default: break;
                    } break;

                case eStatusId.LoginRejected:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Zugang verweigert!"; break;
                        case eLanguages.English: xRetStr = "Login rejected!"; break;
                        default: break;
                    } break;

                case eStatusId.ProcessingMUCPLCs:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Bearbeite MUC-PLCs..."; break;
                        case eLanguages.English: xRetStr = "Processing MUC-PLCs..."; break;
                        default: break;
                    } break;

                case eStatusId.Connecting:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Verbinde..."; break;
                        case eLanguages.English: xRetStr = "Connecting..."; break;
                        default: break;
                    } break;

                case eStatusId.ResponseTimeout: 
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Abbruch: Antwortzeit ueberschritten!"; break;
                        case eLanguages.English: xRetStr = "Abort: Response timeout!"; break;
                        default: break;
                    } break;

                case eStatusId.Abbort: 
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Abbruch!"; break;
                        case eLanguages.English: xRetStr = "Abort!"; break;
                        default: break;
                    } break;

                // Label for a step that was skipped because, as its text says, it had already been
                // executed.
                case eStatusId.Ignored:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Ignoriert, bereits ausgeführt."; break;
                        case eLanguages.English: xRetStr = "Ignored, already executed."; break;
                        default: break;
                    } break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Fixed text for rejected input, with the same null fallback as the other methods.
        /// </summary>
        public static string noticeInputAbort()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Eingabe verweigert!"; break;
                case eLanguages.English: xRetStr = "Input rejected!"; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// The started notice; the finished notice in the next method forms its pair.
        /// </summary>
        public static string noticeParameterizationStarted()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "MUC- Sammel-Parametrierung gestartet..."; break;
                case eLanguages.English: xRetStr = "MUC- collect parameterization has started..."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Finished counterpart of the started notice above.
        /// </summary>
        public static string noticeParameterizationStoped()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "MUC- Sammel-Parametrierung wurde beendet."; break;
                case eLanguages.English: xRetStr = "MUC- collect parameterization has finished."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// This method only supplies the prompt text; it checks no input itself.
        /// </summary>
        public static string noticeInputInvalidIPAdress()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Bitte geben Sie eine gueltige IP ein."; break;
                case eLanguages.English: xRetStr = "Please insert a valid IP address."; break;
                default: break;
            }
            return xRetStr;
        }

        public static string noticeInputInvalidPortNumber()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Bitte geben Sie eine gueltige Portnummer ein."; break;
                case eLanguages.English: xRetStr = "Please insert a valid port number."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// The text asks for a number greater than zero. Like the IP and port prompts, this method
        /// validates nothing.
        /// </summary>
        public static string noticeInputInvalidNumber()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Bitte geben Sie eine gueltige Zahl und groesser Null ein."; break;
                case eLanguages.English: xRetStr = "Please insert a valid number and which is greater than zero."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Heading text shown while files are imported.
        /// </summary>
        public static string noticeImportFilesTitle()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Importiere Dateien."; break;
                case eLanguages.English: xRetStr = "Importing Files."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Text for the preparation step; the outcome text comes from the next method.
        /// </summary>
        public static string noticeCreatingParameterinzingObjects()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Bereite Parametrierung vor."; break;
                case eLanguages.English: xRetStr = "Prepare for parameterising."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Returns two sentences joined by a newline: the outcome, with the negation inserted when
        /// success is false, then either a prompt to press Start or a request to check the file.
        /// Example in German, false: "Vorbereitung zur Parametrierung nicht erfolgreich
        /// abgeschlossen.\nBitte ueberpruefen Sie die Datei!"
        /// </summary>
        public static string noticeCreatingParameterinzingObjectsSuccess(Boolean success)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: 
                    xRetStr = "Vorbereitung zur Parametrierung " + (success ? "" : "nicht") + " erfolgreich abgeschlossen.";
                    // The follow-up line is appended in a second step and depends on the same flag
                    // as the outcome sentence.
                    xRetStr += (success ? "\nDruecken Sie auf Start, um den Parametriervorgang zu starten." : "\nBitte ueberpruefen Sie die Datei!");
                    break;
                case eLanguages.English:
                    xRetStr = "Parameterising preparation has " + (success ? "" : "not") + " successfully completed.";
                    xRetStr += (success ? "\nPress Start to begin the parameterising process." : "\nPlease check the files!");
                    break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Text for a task that is refused because another task has already begun.
        /// </summary>
        public static string noticeWrongState()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Die Aufgabe kann nicht durchgefuehrt werden, da bereits mit einer anderen Aufgabe begonnen wurde!"; break;
                case eLanguages.English: xRetStr = "The task can not be proceed. Another task has been proceed already!"; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Returns the same text as noticeWrongState.
        /// </summary>
        public static string noticeProcessAlreadStarted()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Die Aufgabe kann nicht durchgefuehrt werden, da bereits mit einer anderen Aufgabe begonnen wurde!"; break;
                case eLanguages.English: xRetStr = "The task can not be proceed. Another task has been proceed already!"; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Fixed abort notice, with the same null fallback as the other methods.
        /// </summary>
        public static string noticeTaskAbort()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Die Aufgabe wird abgebrochen!"; break;
                case eLanguages.English: xRetStr = "The task has been aborted!"; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// false gives the task heading. true gives only a prefix ending in a colon and a space,
        /// with no result text of its own.
        /// </summary>
        public static string noticeSyntaxCheckTitle(Boolean isResponse)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German:
                    if (!isResponse) xRetStr = "Auftrag: CSV- Syntax ueberpruefen";
                    else xRetStr = "Ergebnis: ";
                    break;
                case eLanguages.English:
                    if (!isResponse) xRetStr = "Task: Checking CSV- syntax";
                    else xRetStr = "Response: ";
                    break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// fileName is wrapped in quotes and followed by a colon; a null name shows as empty
        /// quotes.
        /// </summary>
        public static string noticeSyntaxCheckFileTitle(String fileName)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Pruefe Inhalt der Datei \"" + fileName + "\":"; break;
                case eLanguages.English: xRetStr = "Analysing the content of the file \"" + fileName + "\":"; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// success inserts the negating word, so true gives "Es wurde keinen Fehler gefunden." When
        /// success is false, nothing is inserted between the surrounding words.
        /// </summary>
        public static string noticeSyntaxCheckResult(Boolean success)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Es wurde " + (success ? "keinen" : "") + " Fehler gefunden."; break;
                case eLanguages.English: xRetStr = "There was " + (success ? "no" : "") + " failure."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// lineNumber is formatted by string concatenation; for example, 12 gives "Leere Zeile bei
        /// 12!" in German.
        /// </summary>
        public static string noticeEmptyLine(Int64 lineNumber)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Leere Zeile bei " + lineNumber + "!"; break;
                case eLanguages.English: xRetStr = "Empty line at " + lineNumber + "!"; break;
                default: break;
            }
            return xRetStr;
        }

        public static string noticeEmptyColumn(Int64 lineNumber, String columnName)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Leerer Eintrag " + (columnName == null ? "" : ("\"" + columnName + "\"")) + " in Zeilennummer " + lineNumber + "!"; break;
                case eLanguages.English: xRetStr = "Empty entry " + (columnName == null ? "" : ("\"" + columnName + "\"")) + " at line " + lineNumber + "!"; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Generic directory prompt. The overload after DirectoryType returns a separate text for
        /// source or destination.
        /// </summary>
        public static string noticeSelectFileDirectory()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Bitte waehlen Sie das Verzeichnis der MUC- Parametrierdateien aus."; break;
                case eLanguages.English: xRetStr = "Please select the directory of the MUC parameter files"; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Selects which prompt the overload below returns.
        /// </summary>
        public enum DirectoryType { Source, Destination }

        /// <summary>
        /// The outer switch picks the language and the inner switch the direction. Neither has a
        /// fallback, so an unrecognised language or a cast value outside the enum returns null.
        /// </summary>
        public static string noticeSelectFileDirectory(DirectoryType directoryType)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: switch (directoryType)
                    {
                        case DirectoryType.Destination: xRetStr = "Bitte geben Sie das Ziel-Verzeichnis für die Ergebnisse an."; break;
                        case DirectoryType.Source: xRetStr = "Bitte geben Sie das Quell-Verzeichnis für die Auftragsdateien an."; break;
                        default: break;
                    } break;
                case eLanguages.English: switch (directoryType)
                    {
                        case DirectoryType.Destination: xRetStr = "Please set the destination directory for the results."; break;
                        case DirectoryType.Source: xRetStr = "Please set the source directory for the tasks."; break;
                        default: break;
                    } break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Prompt to pick the firmware file, with the same null fallback as the other methods.
        /// </summary>
        public static string noticeSelectFirmware()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Bitte waehlen Sie die Firmware Datei aus."; break;
                case eLanguages.English: xRetStr = "Please select the firmware."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// The path is quoted exactly as given; a null path shows as empty quotes.
        /// </summary>
        public static string noticeFileDirectorySelected(String directoryPath)
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Der Verzeichnispfad \"" + directoryPath + "\" wurde ausgewaehlt."; break;
                case eLanguages.English: xRetStr = "The directory \"" + directoryPath + "\" has been selected."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Worded as a yes/no question about the version running on the device. This method only
        /// supplies the text and compares no version.
        /// </summary>
        public static string noticeFirmwareVariant()
        {
            String xRetStr = null;
            switch (language)
            {
                case eLanguages.German: xRetStr = "Bitte waehlen Sie \"Ja\", wenn Ihre \"jetzt\" im MUC laufende Version kleiner als 1.300 ist, um die richtige Upload-Methode auszuwaehlen."; break;
                case eLanguages.English: xRetStr = "Please choose yes, if your \"current\" MUC version is less than 1.300, to select the correct upload method."; break;
                default: break;
            }
            return xRetStr;
        }

        /// <summary>
        /// Returns both the header and the body through out parameters instead of a return value.
        /// </summary>
        public static void noticeFirmwarePacketWindow(out String header, out String text)
        {
            // Every path must assign both out parameters, so setting them first gives callers null
            // for an unrecognised language. The window size of 5 in the text is fixed wording and
            // is not read from any value here.
            header = null; text = null;
            switch (language)
            {
                case eLanguages.German:
                    header = "Paketfenster";
                    text = "Das Paketfenster ist per Default auf 5 gesetzt.\nEin hoehrer Wert wuerde den Updatevorgang beschleunigen,\naber andererseits den normalen Arbeitsprozess des MUCs stoeren.";
                    break;
                case eLanguages.English: header = "Packet Window";
                    text = "The window size is set by default to 5.\nA higher value would accelerate the upload process,\nbut interfere with other normal working MUC processes.";
                    break;
                default: break;
            }
        }
        
        /// <summary>
        /// Converts a meter type number to a label through an out parameter. Types 0 to 5 have
        /// names; any other value becomes its decimal digits, so 9 gives "9".
        /// </summary>
        public static void bSQIMeterType(UInt32 type, out String text)
        {
            // This empty start value is what an unrecognised language yields, unlike the null
            // returned by most other methods.
            text = "";
            switch (language)
            {
                case eLanguages.German:
                     switch (type)
                     {
                         case 0x00000000: text = "Stromzaehler"; break;
                         case 0x00000001: text = "Gaszaehler";   break;
                         case 0x00000002: text = "oelzaehler";   break;
                         case 0x00000003: text = "Waermezaehler"; break;
                         case 0x00000004: text = "Kaltwasserzaehler"; break;
                         case 0x00000005: text = "Warmwasserzaehler"; break;
                         // An unknown type is shown as its number rather than rejected.
                         default: text = type.ToString();       break;
                     } break;
                case eLanguages.English:
                     switch (type)
                     {
                         case 0x00000000: text = "Electric meter"; break;
                         case 0x00000001: text = "Gas meter";   break;
                         case 0x00000002: text = "Oil meter";   break;
                         case 0x00000003: text = "Heat meter"; break;
                         case 0x00000004: text = "Cold water meter"; break;
                         case 0x00000005: text = "Warm water meter"; break;
                         default: text = type.ToString();       break;
                     } break;
                default: break;
            }
        }

        /// <summary>
        /// Maps three register codes to labels. The inner default covers English and any other
        /// language, so only German gets a different text. A code that is not listed returns the
        /// empty string set at the start.
        /// </summary>
        public static String registerOnOffType(UInt64 regType)
        {
            String xRetStr = "";
            switch (regType)
            {
                case 0x8181C7A01BFF: 
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Register OnOff Intern"; break;
                        default: xRetStr = "Register OnOff internal"; break;
                    } 
                    break;

                case 0x8181C7A01CFF:
                    switch (language)
                    {
                        case eLanguages.German: xRetStr = "Register OnOff Extern"; break;
                        default: xRetStr = "Register OnOff external"; break;
                    } 
                    break;
                case 0x8181C7A01DFF:
                    switch (language)
                    {
                        // This register has the same label in both languages.
                        case eLanguages.German: xRetStr = "Register OnOff EDL40"; break;
                        default: xRetStr = "Register OnOff EDL40"; break;
                    } 
                    break;
            }
            return xRetStr;
        }
    
        #endregion
    }
}
