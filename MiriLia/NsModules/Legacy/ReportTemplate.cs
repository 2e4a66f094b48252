using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace MiriLia.NsModules.Legacy
{
    using Legacy = global::SolvoDor;

    /// <summary>
    /// Supplies the values for the placeholders of a report template. Placeholders are written as
    /// [[name]] and may also open with "{[" or close with "]}". GetField is the entry point. It
    /// returns the value to write, FIELD_TO_DEL to remove the placeholder, or null, and also
    /// returns background and text colours and an exclude flag. The instance keeps position state
    /// between calls: IndexLivelliAmbientali, KeyLivelliSorgente and the first/multiple flags. The
    /// result therefore depends on the order in which the placeholders of a document are requested.
    /// </summary>
    public class ReportTemplate
    {
        /// <summary>
        /// Exceptions raised while resolving a placeholder are written to this log and are not
        /// rethrown to the caller.
        /// </summary>
        protected BaseLoggedLegacy _log = new BaseLoggedLegacy();
        /// <summary>
        /// Chiave dei livelli sorgente
        /// </summary>
        public string KeyLivelliSorgente { get; set; } = string.Empty;
        /// <summary>
        /// Campo sorgente in esame.
        /// Stringa che il template utilizza per inserire le singole sorgenti.
        /// </summary>
        public const string FIELD_SORGENTE = "sorgente";
        /// <summary>
        /// Campo data del report.
        /// Stringa che il template utilizza per inserire la data di creazione del report.
        /// </summary>
        [Legacy.TemplateTag("TagDataTooltip")]
        public const string FIELD_DATA_REPORT = "data";
        /// <summary>
        /// Campo data delle misure.
        /// Stringa che il template utilizza per inserire la data di esecuzione delle misure del report.
        /// </summary>
        [Legacy.TemplateTag("TagMeasurementsDateTooltip")]
        public const string FIELD_DATE_MEASUREMENTS = "measurements_date";
        /// <summary>
        /// Campo località.
        /// Stringa che il template utilizza per inserire il luogo del report.
        /// </summary>
        [Legacy.TemplateTag("TagLocalitaTooltip")]
        public const string FIELD_LOCALITA = "località";
        /// <summary>
        /// Campo di inserimento data e luogo.
        /// </summary>
        [Legacy.TemplateTag("TagLuogodataTooltip")]
        public const string FIELD_LUOGODATA = "luogodata";
        /// <summary>
        /// Campo classe territoriale.
        /// Stringa che il template utilizza per inserire la classe territoriale
        /// </summary>
        [Legacy.TemplateTag("Tagclasse_territorialeTooltip")]
        public const string FIELD_CLASSETERR = "classe_territoriale";
        /// <summary>
        /// Campo analisi ambientali.
        /// Stringa che il template utilizza per inserire l'analisi dei livelli ambientali
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_ANALISI_LA = "analisi_livelli_ambientali";
        /// <summary>
        /// Campo limiti classe territoriale.
        /// Stringa che il template utilizza per inserire i limiti della classe territoriale
        /// </summary>
        [Legacy.TemplateTag("Tagclasse_territoriale_limitiTooltip")]
        public const string FIELD_CLASSETERRLIM = "classe_territoriale_limiti";
        /// <summary>
        /// Campo fabbricante fonometro
        /// </summary>
        [Legacy.TemplateTag("Tagmanifacturer_phonTooltip")]
        public const string FIELD_MANIFACTURER_SOUNDLEVELMETER = "manifacturer_phon";
        /// <summary>
        /// Campo fabbricante microfono
        /// </summary>
        [Legacy.TemplateTag("Tagmanifacturer_preTooltip")]
        public const string FIELD_MANIFACTURER_PREAMPLIFIER = "manifacturer_pre";
        /// <summary>
        /// Campo fabbricante cavo
        /// </summary>
        [Legacy.TemplateTag("Tagmanifacturer_ecTooltip")]
        public const string FIELD_MANIFACTURER_EXTENSIONCABLE = "manifacturer_ec";
        /// <summary>
        /// Campo fabbricante capsula
        /// </summary>
        [Legacy.TemplateTag("Tagmanifacturer_microTooltip")]
        public const string FIELD_MANIFACTURER_MICROPHONE = "manifacturer_micro";
        /// <summary>
        /// Campo fabbricante cuffia parabrezza
        /// </summary>
        [Legacy.TemplateTag("Tagmanifacturer_wsTooltip")]
        public const string FIELD_MANIFACTURER_WINDSHIELD = "manifacturer_ws";
        /// <summary>
        /// Campo fabbricante calibratore acustico
        /// </summary>
        [Legacy.TemplateTag("Tagmanifacturer_acTooltip")]
        public const string FIELD_MANIFACTURER_ACOUSTICCALIBRATOR = "manifacturer_ac";
        /// <summary>
        /// Campo fabbricante filtro di ponderazione
        /// </summary>
        [Legacy.TemplateTag("Tagmanifacturer_ofTooltip")]
        public const string FIELD_MANIFACTURER_OCTAVEFILTER = "manifacturer_of";
        /// <summary>
        /// Campo fabbricante filtro di ponderazione a terzi d'ottava
        /// </summary>
        [Legacy.TemplateTag("Tagmanifacturer_tofTooltip")]
        public const string FIELD_MANIFACTURER_TOCTAVEFILTER = "manifacturer_tof";

        /// <summary>
        /// Campo modello fonometro
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_phonTooltip")]
        public const string FIELD_MODEL_SOUNDLEVELMETER = "model_phon";
        /// <summary>
        /// Campo modello microfono
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_preTooltip")]
        public const string FIELD_MODEL_PREAMPLIFIER = "model_pre";
        /// <summary>
        /// Campo modello cavo
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_ecTooltip")]
        public const string FIELD_MODEL_EXTENSIONCABLE = "model_ec";
        /// <summary>
        /// Campo modello capsula
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_microTooltip")]
        public const string FIELD_MODEL_MICROPHONE = "model_micro";
        /// <summary>
        /// Campo modello cuffia parabrezza
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_wsTooltip")]
        public const string FIELD_MODEL_WINDSHIELD = "model_ws";
        /// <summary>
        /// Campo modello calibratore acustico
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_acTooltip")]
        public const string FIELD_MODEL_ACOUSTICCALIBRATOR = "model_ac";
        /// <summary>
        /// Campo modello filtro di ponderazione
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_ofTooltip")]
        public const string FIELD_MODEL_OCTAVEFILTER = "model_of";
        /// <summary>
        /// Campo modello filtro di ponderazione a terzi d'ottava
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_tofTooltip")]
        public const string FIELD_MODEL_TOCTAVEFILTER = "model_tof";
        /// <summary>
        /// Campo seriale fonometro
        /// </summary>
        [Legacy.TemplateTag("Tagsn_phonTooltip")]
        public const string FIELD_SERIALNUMBER_SOUNDLEVELMETER = "sn_phon";
        /// <summary>
        /// Campo seriale microfono
        /// </summary>
        [Legacy.TemplateTag("Tagsn_preTooltip")]
        public const string FIELD_SERIALNUMBER_PREAMPLIFIER = "sn_pre";
        /// <summary>
        /// Campo seriale cavo
        /// </summary>
        [Legacy.TemplateTag("Tagsn_ecTooltip")]
        public const string FIELD_SERIALNUMBER_EXTENSIONCABLE = "sn_ec";
        /// <summary>
        /// Campo seriale capsula
        /// </summary>
        [Legacy.TemplateTag("Tagsn_microTooltip")]
        public const string FIELD_SERIALNUMBER_MICROPHONE = "sn_micro";
        /// <summary>
        /// Campo seriale cuffia parabrezza
        /// </summary>
        [Legacy.TemplateTag("Tagsn_wsTooltip")]
        public const string FIELD_SERIALNUMBER_WINDSHIELD = "sn_ws";
        /// <summary>
        /// Campo seriale calibratore acustico
        /// </summary>
        [Legacy.TemplateTag("Tagsn_acTooltip")]
        public const string FIELD_SERIALNUMBER_ACOUSTICCALIBRATOR = "sn_ac";
        /// <summary>
        /// Campo seriale filtro di ponderazione
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_sn_ofTooltip")]
        public const string FIELD_SERIALNUMBER_OCTAVEFILTER = "sn_of";
        /// <summary>
        /// Campo seriale filtro di ponderazione a terzi d'ottava
        /// </summary>
        [Legacy.TemplateTag("Tagmodel_sn_tofTooltip")]
        public const string FIELD_SERIALNUMBER_TOCTAVEFILTER = "sn_tof";
        /// <summary>
        /// Campo numero certificato fonometro
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_cc_phon_Tooltip")]
        public const string FIELD_CALIBCERT_SOUNDLEVELMETER = "cc_phon";
        /// <summary>
        /// Campo numero certificato microfono
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_cc_pre_Tooltip")]
        public const string FIELD_CALIBCERT_PREAMPLIFIER = "cc_pre";
        /// <summary>
        /// Campo numero certificato cavo
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_cc_ec_Tooltip")]
        public const string FIELD_CALIBCERT_EXTENSIONCABLE = "cc_ec";
        /// <summary>
        /// Campo numero certificato capsula
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_cc_micro_Tooltip")]
        public const string FIELD_CALIBCERT_MICROPHONE = "cc_micro";
        /// <summary>
        /// Campo numero certificato cuffia parabrezza
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_cc_ws_Tooltip")]
        public const string FIELD_CALIBCERT_WINDSHIELD = "cc_ws";
        /// <summary>
        /// Campo numero certificato calibratore acustico
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_cc_ac_Tooltip")]
        public const string FIELD_CALIBCERT_ACOUSTICCALIBRATOR = "cc_ac";
        /// <summary>
        /// Campo numero certificato filtro di ponderazione
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_cc_of_Tooltip")]
        public const string FIELD_CALIBCERT_OCTAVEFILTER = "cc_of";
        /// <summary>
        /// Campo numero certificato filtro di ponderazione a terzi d'ottava
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_cc_tof_Tooltip")]
        public const string FIELD_CALIBCERT_TOCTAVEFILTER = "cc_tof";
        /// <summary>
        /// Campo data certificato fonometro
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_ccd_phon_Tooltip")]
        public const string FIELD_CALIBCERTDATE_SOUNDLEVELMETER = "ccd_phon";
        /// <summary>
        /// Campo data certificato microfono
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_ccd_pre_Tooltip")]
        public const string FIELD_CALIBCERTDATE_PREAMPLIFIER = "ccd_pre";
        /// <summary>
        /// Campo data certificato cavo
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_ccd_ec_Tooltip")]
        public const string FIELD_CALIBCERTDATE_EXTENSIONCABLE = "ccd_ec";
        /// <summary>
        /// Campo data certificato capsula
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_ccd_micro_Tooltip")]
        public const string FIELD_CALIBCERTDATE_MICROPHONE = "ccd_micro";
        /// <summary>
        /// Campo data certificato cuffia parabrezza
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_ccd_ws_Tooltip")]
        public const string FIELD_CALIBCERTDATE_WINDSHIELD = "ccd_ws";
        /// <summary>
        /// Campo data certificato calibratore acustico
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_ccd_ac_Tooltip")]
        public const string FIELD_CALIBCERTDATE_ACOUSTICCALIBRATOR = "ccd_ac";
        /// <summary>
        /// Campo data certificato filtro di ponderazione
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_ccd_of_Tooltip")]
        public const string FIELD_CALIBCERTDATE_OCTAVEFILTER = "ccd_of";
        /// <summary>
        /// Campo data certificato filtro di ponderazione a terzi d'ottava
        /// </summary>
        [Legacy.TemplateTag("Tagcalibcert_ccd_tof_Tooltip")]
        public const string FIELD_CALIBCERTDATE_TOCTAVEFILTER = "ccd_tof";
        /// <summary>
        /// Campo prefisso durata misura.
        /// Stringa che il template utilizza per inserire la durata della misura
        /// di ciascuna sorgente esaminata.
        /// </summary>
        public const string PREFIX_DURATAMISURA = "duratamisura_";
        /// <summary>
        /// Campo nome dell'operatore.
        /// Stringa che il tamplate utilizza per inserire il nome dell'operatore.
        /// </summary>
        public const string FIELD_NOMEOPERATORE = "nomeoperatore";
        /// <summary>
        /// Campo prefisso inizio misura.
        /// Stringa che il template utilizza per inserire l'inizio della misura
        /// di ciascuna sorgente esaminata.
        /// </summary>
        public const string PREFIX_INIZIOMISURA = "iniziomisura_";
        /// <summary>
        /// Campo overSML.
        /// Stringa che il template utilizza per inserire la lettura
        /// di Over di quando fu fatta la misura.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_OVERSLM = "overslm";
        /// <summary>
        /// Campo overOBA.
        /// Stringa che il template utilizza per inserire la lettura
        /// di Over di quando fu fatta la misura.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_OVEROBA = "overoba";
        /// <summary>
        /// Campo tabella frequenze.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_TABELLAFREQUENZE = "tabellafrequenze";
        /// <summary>
        /// Campo tabella percentili.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_PERCENTILI = "percentili";
        /// <summary>
        /// Campo istogramma frequenze.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_ISTOGRAMMAFREQUENZE = "istogrammafrequenze";
        /// <summary>
        /// Campo grafico principale del periodo di riferimento.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_GRAFICOPRINCIPALE = "graficoprincipale";
        /// <summary>
        /// Prefisso del tag grafico
        /// </summary>        
        public const string PREFIX_TAG_GRAFICO = "GRAPHIC_";
        /// <summary>
        /// Prefisso del tag tabelle
        /// </summary>        
        public const string PREFIX_TAG_TABLE = "TABLE_";
        /// <summary>
        /// Prefisso del tag sorgenti
        /// </summary>        
        public const string PREFIX_TAG_SORGENTE = "SORGENTE_";
        /// <summary>
        /// Prefisso del tag livelli ambientali
        /// </summary>        
        public const string PREFIX_TAG_LIVELLO_AMBIENTALE = "LIVELLO_AMBIENTALE_";
        /// <summary>
        /// Prefisso del tag LAeqTR
        /// </summary>        
        public const string PREFIX_TAG_LAEQTR = "LAEQTR_";
        /// <summary>
        /// Prefisso del tag periodo maggior rumore
        /// </summary>        
        public const string PREFIX_TAG_PERIODOMAGGIORRUMORE = "MAXNOISE_PERIOD_";
        /// <summary>
        /// Prefisso del tag LDEN
        /// </summary>        
        public const string PREFIX_TAG_LDEN = "LDEN_";
        /// <summary>
        /// Prefisso del tag per le statistiche
        /// </summary>        
        public const string PREFIX_TAG_STATISTICA = "STATISTICA_";
        /// <summary>
        /// Segnaposto durata complessiva.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_DURATA_COMPLESSIVA_SORGENTE = "durata_complessiva_sorgente";
        /// <summary>
        /// Segnaposto durata periodo.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_DURATA_PERIODO_SORGENTE = "durata_periodo_sorgente";
        /// <summary>
        /// Segnaposto durata impostata.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_DURATA_IMPOSTATA_SORGENTE = "durata_impostata";
        /// <summary>
        /// Segnaposto ripetizioni impulsi.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_RIPETIZIONI_IMPULSI = "ripetizioni_impulsi";
        /// <summary>
        /// Segnaposto ripetizioni impulsi massimo.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_RIPETIZIONI_IMPULSI_MAX = "ripetizioni_impulsi_max";
        /// <summary>
        /// Segnaposto frequenza tonale.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_FREQUENZA_TONALE = "frequenza_tonale";
        /// <summary>
        /// Segnaposto durata complessiva tonale.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_DURATA_COMPLESSIVA_TONALE = "durata_complessiva_tonale";
        /// <summary>
        /// Segnaposto durata complessiva misura.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_DURATA_COMPLESSIVA_MISURA = "durata_complessiva_misura";
        /// <summary>
        /// Segnaposto ampiezza max tonale.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_AMPIEZZA_MAX_TONALE = "ampiezza_max_tonale";
        /// <summary>
        /// Segnaposto Ki.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_KI = "ki";
        /// <summary>
        /// Segnaposto Kt.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_KT = "kt";
        /// <summary>
        /// Segnaposto Kb.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_KB = "kb";
        /// <summary>
        /// Segnaposto tempo parziale.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_TEMPO_PARZIALE = "tempo_parziale";
        /// <summary>
        /// Segnaposto classe territoriale.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_CLASSE_TERRITORIALE_ANALISI = "classe_territoriale_analisi";
        /// <summary>
        /// Segnaposto LAeq
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_LAEQ = "laeq";
        /// <summary>
        /// Segnaposto LA
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_LA = "la";
        /// <summary>
        /// Segnaposto LC
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_LC = "lc";
        /// <summary>
        /// Segnaposto LAres
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_LARES = "lares";
        /// <summary>
        /// Segnaposto LAd
        /// </summary>
        [Legacy.TemplateTag("", true)]
        public const string FIELD_LIV_DIFF = "liv_diff";
        /// <summary>
        /// Segnaposto limite del livello differenziale
        /// </summary>
        [Legacy.TemplateTag("", true)]
        public const string FIELD_LIMITE_LIVELLO_DIFFERENZIALE = "limite_livello_differenziale";
        /// <summary>
        /// Segnaposto limite del livello di immissione
        /// </summary>
        [Legacy.TemplateTag("", true)]
        public const string FIELD_LIMITE_LIVELLO_IMMISSIONE = "limite_livello_immissione";
        /// <summary>
        /// Segnaposto limite del livello di emissione
        /// </summary>
        [Legacy.TemplateTag("", true)]
        public const string FIELD_LIMITE_LIVELLO_EMISSIONE = "limite_livello_emissione";
        /// <summary>
        /// Segnaposto limite del livello di qualita
        /// </summary>
        [Legacy.TemplateTag("", true)]
        public const string FIELD_LIMITE_LIVELLO_QUALITA = "limite_livello_quality";
        /// <summary>
        /// Segnaposto ampiezza tonale in phon
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_AMPIEZZA_TONALE_PHON = "ampiezza_tonale_phon";
        /// <summary>
        /// Segnaposto cliente
        /// </summary>
        [Legacy.TemplateTag("TagClienteTooltip")]
        public const string FIELD_CLIENTE = "cliente";
        /// <summary>
        /// Segnaposto indirizzo cliente
        /// </summary>
        [Legacy.TemplateTag("TagAddrclienteTooltip")]
        public const string FIELD_ADDR_CLIENTE = "addrcliente";
        /// <summary>
        /// Segnaposto responsabile
        /// </summary>
        [Legacy.TemplateTag("TagResponsabileTooltip")]
        public const string FIELD_RESPONSABILE = "responsabile";
        /// <summary>
        /// Segnaposto indirizzo responsabile
        /// </summary>
        [Legacy.TemplateTag("TagAddrResponsabileTooltip")]
        public const string FIELD_ADDR_RESPONSABILE = "responsibleaddress";
        /// <summary>
        /// Segnaposto contatto responsabile
        /// </summary>
        [Legacy.TemplateTag("TagContactsResponsabileTooltip")]
        public const string FIELD_CONTACTS_RESPONSABILE = "responsiblecontacts";
        /// <summary>
        /// Segnaposto certificato responsabile
        /// </summary>
        [Legacy.TemplateTag("TagCertResponsabileTooltip")]
        public const string FIELD_CERT_RESPONSABILE = "responsiblecertificate";
        /// <summary>
        /// Segnaposto operatore
        /// </summary>
        [Legacy.TemplateTag("TagOperatoreTooltip")]
        public const string FIELD_OPERATORE = "operatore";
        /// <summary>
        /// Segnaposto parametro
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_PARAMETRO = "parametro";
        /// <summary>
        /// Segnaposto temperatura
        /// </summary>
        [Legacy.TemplateTag("TagTemperaturaAmbienteTooltip")]
        public const string FIELD_TEMPERATURA = "ta";
        /// <summary>
        /// Segnaposto pressione
        /// </summary>
        [Legacy.TemplateTag("TagPressioneAmbienteTooltip")]
        public const string FIELD_PRESSIONE = "pa";
        /// <summary>
        /// Segnaposto umidità
        /// </summary>
        [Legacy.TemplateTag("TagUmiditàRelativaTooltip")]
        public const string FIELD_UMIDITA = "ua";
        /// <summary>
        /// Segnaposto sensibilità correzione
        /// </summary>
        [Legacy.TemplateTag("TagLivelloCorrezioneTooltip")]
        public const string FIELD_SENS_CORREZIONE = "refcorr";
        /// <summary>
        /// Segnaposto sensibilità livello appareccho
        /// </summary>
        [Legacy.TemplateTag("TagLivelloCalibrazioneTooltip")]
        public const string FIELD_SENS_LIV_APP = "splacal";
        /// <summary>
        /// Segnaposto messa in punto prima
        /// </summary>
        [Legacy.TemplateTag("TagMessainPuntoPrimaTooltip")]
        public const string FIELD_MESSA_IN_PUNTO_PRIMA = "splmpcal";
        /// <summary>
        /// Segnaposto messa in punto dopo
        /// </summary>
        [Legacy.TemplateTag("TagMessainPuntoDopoTooltip")]
        public const string FIELD_MESSA_IN_PUNTO_DOPO = "splmdcal";
        //***********************************************************************
        //******************** NON TRADOTTI *************************************
        //***********************************************************************
        /// <summary>
        /// Campo analisi ambientali.
        /// Stringa che il template utilizza per inserire l'analisi dei livelli ambientali.
        /// ATTENZIONE per poter utilizzare questo tag occorre modificare il template word:
        /// questo tag deve essere sostituito da:
        /// - [[begin_level_block]]
        /// - [[analisi_livelli_ambientali]]
        /// - [[end_level_block]]
        /// Le prime due righe vanno inserite in una riga separata sopra la tabella.
        /// </summary>
        public const string TABLE_ANALISI_AMBIENTALE = "[[analisi_livelli_ambientali]]";
        /// <summary>
        /// Campo analisi ambientali end.
        /// Stringa che il template utilizza per inserire la fine dell'analisi dei livelli ambientali.
        /// ATTENZIONE per poter utilizzare questo tag occorre modificare il template word:
        /// questo tag deve essere sostituito da:
        /// - [[analisi_end]]
        /// - [[end_environ_block]]
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_ANALISI_END = "analisi_end";
        /// <summary>
        /// Campo livello inizio sorgente.
        /// Stringa che il template utilizza per inserire l'inizio della sorgente.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_LIVELLO_INIZIO_SORGENTE = "srcstart";
        /// <summary>
        /// Campo livello fine sorgente.
        /// Stringa che il template utilizza per inserire la fine della sorgente.
        /// </summary>
        [Legacy.TemplateTag("srcend", false)]
        public const string FIELD_LIVELLO_FINE_SORGENTE = "srcend";
        /// <summary>
        /// Campo periodo riferimento.
        /// Stringa che il template utilizza per inserire il periodo di riferimento.
        /// </summary>
        [Legacy.TemplateTag("periodo_riferimento", false)]
        public const string FIELD_PERIODO_RIFERIMENTO = "periodo_riferimento";
        /// <summary>
        /// Campo livello periodo riferimento.
        /// Stringa che il template utilizza per inserire il nome del periodo di riferimento.
        /// </summary>
        [Legacy.TemplateTag("periodoriferimentoname", false)]
        public const string FIELD_LIVELLO_PERIODO_RIFERIMENTO_NAME = "periodoriferimentoname";
        /// <summary>
        /// Campo livello periodo riferimento.
        /// Stringa che il template utilizza per inserire l'orario del periodo di riferimento.
        /// </summary>
        [Legacy.TemplateTag("periodoriferimentoname", false)]
        public const string FIELD_LIVELLO_PERIODO_RIFERIMENTO = "periodoriferimento";
        /// <summary>
        /// Campo inizio blocco livelli ambientali
        /// Stringa che il template utilizza per eliminare l'inizio del blocco di livelli ambientali
        /// </summary>
        public const string FIELD_BEGIN_ENVIRON_BLOCK = "begin_environ_block";
        /// <summary>
        /// Campo fine blocco livelli ambientali
        /// Stringa che il template utilizza per eliminare la fine del blocco di livelli ambientali
        /// </summary>
        public const string FIELD_END_ENVIRON_BLOCK = "end_environ_block";
        /// <summary>
        /// Campo inizio blocco livelli sorgente
        /// Stringa che il template utilizza per eliminare l'inizio del blocco di livelli sorgente
        /// </summary>
        public const string FIELD_BEGIN_LEVEL_BLOCK = "begin_level_block";
        /// <summary>
        /// Campo fine blocco livelli sorgente
        /// Stringa che il template utilizza per eliminare la fine del blocco di livelli sorgente
        /// </summary>
        public const string FIELD_END_LEVEL_BLOCK = "end_level_block";
        /// <summary>
        /// Campo di eliminazione .
        /// Stringa che indica che bisogna eliminare il segnaposto.
        /// </summary>
        [Legacy.TemplateTag("", false)]
        public const string FIELD_TO_DEL = "DEL";
        /// <summary>
        /// Nome della proprietà che rappresenta il titolo.
        /// </summary>
        public const string CAPTION_PROPERTY = "Caption";
        /// <summary>
        /// Campo delle note delle singole sorgenti
        /// </summary>
        public const string FIELD_NOTE = "note";
        /// <summary>
        /// Tag delle note dell'analisi bassa frequenza
        /// </summary>
        public const string FIELD_LOWFREQUENCY_ANALYSIS = "low_frequency_analysis";
        /// <summary>
        /// Tag delle note alta frequenza
        /// </summary>
        public const string FIELD_HIGHFREQUENCY_ANALYSIS = "high_frequency_analysis";

        /// <summary>
        /// Collezione ordinata dei nomi dei flag.
        /// Viene resituita una lista di tuple in cui nella prima coordinata c'è il
        /// tag e nella seconda il nome descrittivo.
        /// </summary>
        /// <returns>Lista di tuple dei tag di segnaposto.</returns>
        public static List<(string, string)> GetFlagsNames()
        {
            // Only public static fields whose names start with "FIELD_" are listed. PREFIX_ and
            // TABLE_ constants are never offered, whatever attributes they carry.
            IEnumerable<FieldInfo> flags = typeof(ReportTemplate).GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(m => m.Name.StartsWith("FIELD_"));
            // Each entry is (placeholder text, tooltip).
            var ret = new List<(string, string)>();
            foreach (FieldInfo f in flags)
            {
                // With an attribute, ShowInList decides whether the field is listed. Without one,
                // the field is always listed.
                if (f.GetCustomAttribute(typeof(Legacy.TemplateTagAttribute)) is Legacy.TemplateTagAttribute tta)
                {
                    if (tta.ShowInList)
                    {
                        // c'è scritto di mostrare il flag in lista.
                        string tooltip = tta.Tooltip ?? f.GetValue(null).ToString();
                        // The ?? operator replaces only a null tooltip. An attribute with an empty
                        // tooltip, such as the one on liv_diff, is listed with an empty tooltip
                        // and not with its tag.
                        ret.Add((f.GetValue(null).ToString(), tooltip));
                    }
                }
                else
                {
                    // se non c'è un attributo di default va mostrato nella lista
                    string tooltip = f.GetValue(null).ToString();
                    // Without an attribute, the tag text also serves as the tooltip.
                    ret.Add((f.GetValue(null).ToString(), tooltip));
                }
            }

            // Tuples sort by tag first and by tooltip only when tags are equal, so the list is
            // alphabetical by placeholder text.
            ret.Sort();
            return ret;
        }
        /// <summary>
        /// Restituisce la chiave dal campo.
        /// </summary>
        /// <param name="fieldName">Campo di ricerca.</param>
        /// <param name="prefix">Prefisso nel campo.</param>
        /// <param name="ignoreUnderscore">indica se ci può essere un suffisso.</param>
        /// <returns>Chiave o stringa vuota.</returns>
        public static string GetKeyFromField(string fieldName, string prefix, bool ignoreUnderscore = false)
        {
            // If the prefix is absent or nothing follows it, the result stays empty. Callers test
            // for that with IsNullOrEmpty.
            string key = string.Empty;
            // StartsWith here is culture-sensitive and case-sensitive. Prefixes are passed in
            // upper case, so callers must pass the field name in its original case.
            if (fieldName.StartsWith(prefix))
                if (fieldName.Length > prefix.Length)
                {
                    // Example: "[[SORGENTE_3_LA]]" with prefix "[[SORGENTE_" leaves "3_LA]]".
                    string str = fieldName.Remove(0, prefix.Length);
                    // This check cannot fail after the length check above. It is a second guard
                    // only.
                    if (str.Length > 0)
                    {
                        // c'è una chiave
                        // va potata da dei suffissi
                        if (str.IndexOf('_') > 0 && !ignoreUnderscore)
                        {
                            // Keeps the text up to the first underscore. "3_LA]]" gives "3". An
                            // underscore at position 0 does not count, so "_x]]" is kept whole.
                            key = str.Substring(0, str.IndexOf('_'));
                        }
                        else
                        {
                            // With ignoreUnderscore the closing "]]" is still included. For
                            // "[[iniziomisura_P1]]" the key is "P1]]", and callers strip the last
                            // two characters themselves.
                            key = str;
                        }
                    }
                }
            return key;
        }
        /// <summary>
        /// Restituisce l'indice dal campo.
        /// </summary>
        /// <param name="fieldName">Campo di ricerca.</param>
        /// <param name="prefix">Prefisso nel campo.</param>
        /// <returns>Indice o -1.</returns>
        public static int GetIndexFromField(string fieldName, string prefix)
        {
            // -1 means "no index". It is returned for a missing prefix, an empty remainder or a
            // non-numeric key.
            int key = -1;
            if (fieldName.StartsWith(prefix))
            {
                if (fieldName.Length > prefix.Length)
                {
                    // Example: "[[LIVELLO_AMBIENTALE_2_Caption]]" leaves "2_Caption]]".
                    string str = fieldName.Remove(0, prefix.Length);
                    if (str.Length > 0)
                    {
                        // c'è una chiave
                        // va potata da delle parentesi quadre.
                        string keyString = str.Substring(0, str.Length - 2);
                        // va potata da dei suffissi
                        if (str.IndexOf('_') > 0)
                        {
                            // An underscore after position 0 overrides the bracket-stripped value.
                            // "2_Caption]]" gives "2", and "5]]" without an underscore gives "5".
                            keyString = str.Substring(0, str.IndexOf('_'));
                        }
                        // A non-numeric key leaves -1. Only FormatException is caught here. Any
                        // other conversion error reaches the caller's handler.
                        try
                        {
                            key = Convert.ToInt32(keyString);
                        }
                        catch (FormatException) { }
                    }
                }
            }
            return key;
        }
        /// <summary>
        /// Prende il nome della proprietà dalla campo.
        /// </summary>
        /// <param name="fieldName">Campo.</param>
        /// <returns>Stringa di proprietà.</returns>
        public static string GetPropertyFromField(string fieldName)
        {
            // Empty when the name has no underscore after position 0.
            string ret = string.Empty;
            // The property is the text after the last underscore, minus the two closing
            // characters.
            int last = fieldName.LastIndexOf("_");
            if (last > 0)
            {
                // Example: "[[STATISTICA_1_L90]]" has its last '_' at 14 and length 20, so it
                // takes 20-14-3 = 3 characters from 15, giving "L90". The name must be at least
                // two characters longer than last+1, or Substring throws.
                ret = fieldName.Substring(last + 1, fieldName.Length - last - 3);
            }

            return ret;
        }

        public int IndexLivelliAmbientali { get; set; }
        /// <summary>
        /// Campo sorgente in analisi.
        /// Stringa che il template utilizza per inserire la sorgente di 
        /// cui si generano i report.
        /// </summary>
        public string Sorgente { get; set; }
        /// <summary>
        /// Durata della misura e data dell'inizio sono messi per ogni 
        /// sorgente, perciò si aggiornano ogni volta che si punta una nuova
        /// sorgente
        /// </summary>
        public double DurataMisura { get; set; }
        /// <summary>
        /// Data di inizio della misura della sorgente in analisi.
        /// </summary>
        public DateTime InizioMisura { get; set; }
        /// <summary>
        /// Campo nome operatore.
        /// Stringa che il template utilizza per inserire il nome dell'operatore.
        /// </summary>
        public string NomeOperatore { get; set; }
        /// <summary>
        /// Campo di overOML.
        /// Stringa che il template utilizza per inserire la lettura 
        /// di Over di quando fu fatta la misura.
        /// </summary>
        public double OverSLM { get; set; }
        /// <summary>
        /// Campo di overOBA.
        /// Stringa che il template utilizza per inserire la lettura 
        /// di Over di quando fu fatta la misura.
        /// </summary>
        public double overOBA { get; set; }
        /// <summary>
        /// Dizionario dei limiti dei livelli di emissione per il report
        /// corente
        /// </summary>
        public Dictionary<string, double> LimiteLivelloEmissione { get; set; } = new Dictionary<string, double>();
        /// <summary>
        /// Dizionario dei limiti dei livelli di immissione per il report
        /// corente
        /// </summary>
        public Dictionary<string, double> LimiteLivelloImmissione { get; set; } = new Dictionary<string, double>();
        /// <summary>
        /// Dizionario dei limiti dei livelli differenziali per il report
        /// corente
        /// </summary>
        public Dictionary<string, double> LimiteLivelloDifferenziale { get; set; } = new Dictionary<string, double>();
        /// <summary>
        /// Dizionario dei limiti dei livelli di qualità per il report
        /// corente
        /// </summary>
        public Dictionary<string, double> LimiteLivelloQualità { get; set; } = new Dictionary<string, double>();
        /// <summary>
        /// Classe territoriale.
        /// </summary>
        public string ClasseTerritoriale { get; set; }

        /// <summary>
        /// Sorgente grafici da rendere possibili per singola chiave (chiave + indice)
        /// </summary>
        public Dictionary<string, List<LegacyReportGrafico>> Grafici { get; set; } = new Dictionary<string, List<LegacyReportGrafico>>();

        /// <summary>
        /// Sorgente livelli Ambientali per ciascun report da rendere possibili
        /// </summary>
        public Dictionary<string, LegacyReportTabella> Tabelle { get; set; } = new Dictionary<string, LegacyReportTabella>();

        /// <summary>
        /// Tabelle Excel
        /// </summary>
        public Dictionary<string, byte[]> TabelleExcel { get; set; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// Sorgente livelli Ambientali per ciascun report da rendere possibili
        /// </summary>
        public Dictionary<int, LegacyReportLivelloAmbientale> LivelliAmbientali { get; set; } = new Dictionary<int, LegacyReportLivelloAmbientale>();
        /// <summary>
        /// Dizionario delle statistiche
        /// </summary>
        public Dictionary<int, LegacyStatistiche> Statistiche { get; set; } = new Dictionary<int, LegacyStatistiche>();
        /// <summary>
        /// Dizionario del LAeqTR.
        /// </summary>
        public Dictionary<string, LegacyReportLAeqTR> LAeqTR { get; set; } = new Dictionary<string, LegacyReportLAeqTR>();
        /// <summary>
        /// Dizionario del periodo maggior rumore
        /// </summary>
        public Dictionary<string, LegacyObjectTable> PeriodoMaggiorRumore { get; set; } = new Dictionary<string, LegacyObjectTable>();
        /// <summary>
        /// Dizionario dei dati LDEN.
        /// </summary>
        public Dictionary<string, LegacyObjectTable> Lden { get; set; } = new Dictionary<string, LegacyObjectTable>();
        /// <summary>
        /// Livelli sorgente per il report
        /// </summary>
        public Dictionary<string, LegacySorgenteLivelli> LivelliSorgenti { get; set; } = new Dictionary<string, LegacySorgenteLivelli>();
        /// <summary>
        /// Indica che il primo elemento non va archiviato.
        /// </summary>
        private bool _livelliAmbientaliFirst = true;
        /// <summary>
        /// Indica che il primo elemento non va archiviato.
        /// </summary>
        private bool _livelliSorgenteFirst = true;
        /// <summary>
        /// Indica che ci sono più pagine in cui è oresente il livello ambientale.
        /// </summary>
        private bool _livelliAmbientaliMultipli;
        /// <summary>
        /// Indica che ci sono più pagine in cui è oresente il livello sorgente.
        /// </summary>
        private bool _livelliSorgenteMultipli;
        /// <summary>
        /// Inizia un nuovo report azzerando l'indice dei livelli ambientali.
        /// </summary>
        public void BeginReport()
        {
            // Resets the rolling environmental-level index. Call this before filling a new
            // document, together with the first-caption flags if the instance is reused.
            IndexLivelliAmbientali = 0;
        }
        /// <summary>
        /// Passa al report successivo incrementando l'indice dei livelli ambientali.
        /// </summary>
        public void NextReport()
        {
            // Advances to the next environmental-level entry. It has the same effect as an
            // [[analisi_end]] placeholder.
            IndexLivelliAmbientali += 1;
        }
        /// <summary>
        /// Sovrascrivere per impostare via codice il valore di un flag all'interno del template.
        /// </summary>
        /// <param name="fieldName">Nome del flag da impostare.</param>
        /// <param name="bgColor">Priorità del colore sfondo.</param>
        /// <param name="fgColor">Priorità del colore sfondo.</param>
        /// <param name="exclude">Indica se il segnaposto va toccato oppure no.</param>
        /// <returns>Testo del flag relativo o null per eliminare il segnaposto.</returns>
        public virtual object GetField(string fieldName, out WdColor bgColor, out WdColor fgColor, out bool exclude)
        {
            // Defaults: automatic colours, placeholder not excluded and null value. These are what
            // the caller gets if resolution throws part way through.
            bgColor = WdColor.wdColorAutomatic;
            fgColor = WdColor.wdColorAutomatic;
            object retText = null;
            exclude = false;
            try
            {
                if (!string.IsNullOrEmpty(fieldName))
                {
                    // Returns the lower-cased inner name. It is empty when the text does not have
                    // the [[...]] form.
                    string lowFieldName = GetFieldName(fieldName);
                    if (!string.IsNullOrEmpty(lowFieldName))
                    {
                        // The original fieldName is passed alongside the lowercase name. The
                        // prefix and limit lookups further down are case-sensitive and need the
                        // original text.
                        retText = GetField2(fieldName,
                            ref bgColor,
                            ref fgColor,
                            ref exclude,
                            lowFieldName);

                    }
                    else
                    {
                        // Text without placeholder syntax is left untouched in the document.
                        exclude = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failing placeholder yields null with
                // whatever colour and exclude values were already set.
                _log.Log.Error(ex);
            }

            return retText;
        }
        /// <summary>
        /// Restituisce il campo limite
        /// </summary>
        /// <param name="fieldName">Campo da considerare.</param>
        /// <returns>Valore restituito oppure null.</returns>
        private object GetLimiteField(string fieldName)
        {
            // Null means "not a limit placeholder" and lets GetField2 move on to the shape lookup.
            object retVal = null;
            // Placeholders have the form [[<limit name>_<key>]], for example
            // [[limite_livello_immissione_diurno]]. The last underscore separates the limit name
            // from its dictionary key.
            int i = fieldName.LastIndexOf("_");
            if (i != -1)
            {
                // Skips the two opening characters. For the example this gives
                // "limite_livello_immissione".
                string campo = fieldName.Substring(2, i - 2);
                // With a "]]" or "]}" ending, two characters are dropped after the key. For the
                // example, length 36 and i 25 give 36-25-3 = 8, which is "diurno".
                int suffixLen = fieldName.Length - i - 3;
                string key = fieldName.Substring(i + 1, suffixLen);
                // The match is case-sensitive against the lowercase constants and uses the name as
                // written in the template.
                switch (campo)
                {
                    case FIELD_LIMITE_LIVELLO_DIFFERENZIALE:
                        // A missing key leaves null instead of throwing, so an unconfigured limit
                        // falls through to the shape lookup.
                        if (LimiteLivelloDifferenziale.ContainsKey(key))
                        {
                            retVal = LimiteLivelloDifferenziale[key];
                        }
                        break;
                    case FIELD_LIMITE_LIVELLO_EMISSIONE:
                        if (LimiteLivelloEmissione.ContainsKey(key))
                        {
                            retVal = LimiteLivelloEmissione[key];
                        }
                        break;
                    case FIELD_LIMITE_LIVELLO_IMMISSIONE:
                        if (LimiteLivelloImmissione.ContainsKey(key))
                        {
                            retVal = LimiteLivelloImmissione[key];
                        }
                        break;
                    case FIELD_LIMITE_LIVELLO_QUALITA:
                        if (LimiteLivelloQualità.ContainsKey(key))
                        {
                            retVal = LimiteLivelloQualità[key];
                        }
                        break;
                }
            }

            return retVal;
        }
        /// <summary>
        /// Imposta il colore di soglia.
        /// </summary>
        /// <typeparam name="T">Tipo da definire.</typeparam>
        /// <param name="bgColor">Colore di priorità sfondo.</param>
        /// <param name="fgColor">Colore di priorità testo.</param>
        /// <param name="valObj">Valore collegato al segnaposto.</param>
        /// <param name="soglia">Soglia da paragonare.</param>
        /// <param name="test">Valore booleano alternativo</param>
        private static void SetColorSoglia<T>(out WdColor bgColor, out WdColor fgColor, object valObj, T soglia, bool? test = null) where T : IComparable
        {
            // When neither a test flag nor a comparable value is given, both colours stay
            // automatic and the text is not highlighted.
            bgColor = WdColor.wdColorAutomatic;
            fgColor = WdColor.wdColorAutomatic;
            if (test != null)
            {
                // When an explicit exceedance flag is given, it decides the colour and the value
                // is ignored: red for true, green for false.
                bgColor = (bool)test ? WdColor.wdColorRed : WdColor.wdColorGreen;
            }
            else if (valObj is T val)
            {
                // Compares only when the boxed value is exactly of type T. With a double threshold
                // such as 0d, an int or decimal value, or null, gets no colour. Example: Kb = 3.0
                // against 0d gives red, and 0.0 gives green.
                bgColor = val.CompareTo(soglia) > 0 ? WdColor.wdColorRed : WdColor.wdColorGreen;
            }
            if (bgColor != WdColor.wdColorAutomatic)
            {
                // White text is set only together with a red or green background, to keep it
                // readable.
                fgColor = WdColor.wdColorWhite;
            }
        }
        /// <summary>
        /// Filtra il testo del segnaposto.
        /// </summary>
        /// <param name="text">Testo da filtrare.</param>
        /// <returns>Stringa filtrata.</returns>
        public static string GetFieldName(string text)
        {
            string ret = string.Empty;
            // The name is taken between "[[" or "{[" and "]]" or "]}". The group is greedy, so it
            // runs up to the last matching closing pair in the text.
            var rgx = new Regex(@"[\[\{]\[(?<fieldname>.+)\][\]\}]");
            // Matching is done on lowercase text, so the returned name is always lowercase.
            string lowText = text.ToLower();
            Match m = rgx.Match(lowText);
            if (m.Success)
            {
                if (m.Groups?.Count > 0)
                {
                    // Empty when the text does not match. GetField treats that as "exclude".
                    ret = m.Groups["fieldname"]?.Value;
                }
            }

            return ret;
        }
        /// <summary>
        /// Prende il campo Sorgente.
        /// </summary>
        /// <param name="fieldName">Nome del campo dei segnaposto.</param>
        /// <returns>Campo restituito.</returns>
        private object GetSorgenteField(string fieldName)
        {
            object retVal = null;
            // ignoreUnderscore keeps source names that contain underscores whole. The key still
            // ends with "]]".
            string key = GetKeyFromField(fieldName, "[[" + PREFIX_INIZIOMISURA, true);
            if (!string.IsNullOrEmpty(key))
            {
                // Drops the closing "]]". "[[iniziomisura_P1]]" gives "P1", which is compared with
                // the current Sorgente.
                key = key?.Substring(0, key.Length - 2);

                // Only the source currently being reported gets a value. Tags for other sources
                // yield null and fall through to the later lookups.
                if (key == Sorgente)
                {
                    retVal = InizioMisura;
                }
            }
            // Runs even after a start-time match. A name matching both prefixes would get the
            // duration.
            key = GetKeyFromField(fieldName, "[[" + PREFIX_DURATAMISURA, true);
            if (!string.IsNullOrEmpty(key))
            {

                key = key?.Substring(0, key.Length - 2);

                if (key == Sorgente)
                {
                    retVal = DurataMisura;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Prende il campo con forma.
        /// </summary>
        /// <param name="fieldName">Nome del segnaposto.</param>
        /// <param name="exclude">Indica se escludere il segnaposto.</param>
        /// <returns>Campo o null.</returns>
        private object GetShapeField(string fieldName, out bool exclude)
        {
            object retVal = null;
            // Stays true for names outside the shape prefixes, so such unknown placeholders are
            // left untouched.
            exclude = true;
            // These prefix checks are case-sensitive and need the original upper-case tag text.
            if (fieldName.StartsWith("[[GRAPHIC_") ||
                fieldName.StartsWith("[[TABLE_") ||
                fieldName.StartsWith("[[LIVELLO_AMBIENTALE_") ||
                fieldName.StartsWith("[[LAEQTR_") ||
                fieldName.StartsWith("[[MAXNOISE_PERIOD_") ||
                fieldName.StartsWith("[[STATISTICA_") ||
                fieldName.StartsWith("[[LDEN_") ||
                fieldName.StartsWith("[[SORGENTE_"))
            {
                // A recognised shape tag with no data behind it defaults to removal from the
                // document.
                retVal = FIELD_TO_DEL;
                // Every lookup is computed up front. The if/else chain below then applies them in
                // a fixed order: environmental levels, statistics, sources, charts, Excel tables,
                // LAeqTR, maximum-noise period, LDEN.
                int index = GetIndexFromField(fieldName, "[[" + PREFIX_TAG_LIVELLO_AMBIENTALE);
                int indexS = GetIndexFromField(fieldName, "[[" + PREFIX_TAG_STATISTICA);
                string keyS = GetKeyFromField(fieldName, "[[" + PREFIX_TAG_SORGENTE);
                string keyL = GetKeyFromField(fieldName, "[[" + PREFIX_TAG_LAEQTR);

                // Index 0 tags are redirected to the rolling page index. This must happen before
                // the dictionary lookup.
                index = SetIndexLivelliAmbientali(fieldName, index);

                if (index >= 0 && LivelliAmbientali.ContainsKey(index))
                {
                    LegacyReportLivelloAmbientale lra = LivelliAmbientali[index];
                    if (lra != null)
                    {
                        string property = GetPropertyFromField(fieldName);
                        // The property named after the last underscore is read by reflection. An
                        // unknown name gives null, which the caller receives as the value.
                        PropertyInfo pi = lra.GetType().GetProperty(property);
                        retVal = pi?.GetValue(lra);
                    }
                }
                else if (indexS >= 0 && Statistiche.ContainsKey(indexS))
                {
                    retVal = GetCampoStatistico(fieldName, indexS);
                }
                else if (!string.IsNullOrEmpty(keyS))
                {
                    retVal = GetLivelloSorgente(fieldName);
                }
                else if (Grafici.ContainsKey(fieldName))
                {
                    // Charts, Excel tables, maximum-noise periods and LDEN tables are keyed by the
                    // full tag text, including the brackets, as written.
                    retVal = Grafici[fieldName];
                }
                else if (TabelleExcel.ContainsKey(fieldName))
                {
                    retVal = TabelleExcel[fieldName];
                }
                else if (LAeqTR.ContainsKey(keyL))
                {
                    string property = GetPropertyFromField(fieldName);
                    // Tells the shared LAeqTR object which property this tag wants before it is
                    // returned. The object is modified in place.
                    LAeqTR[keyL].SetType(property);
                    retVal = LAeqTR[keyL];
                }
                else if (PeriodoMaggiorRumore.ContainsKey(fieldName))
                {
                    retVal = PeriodoMaggiorRumore[fieldName];
                }
                else if (Lden.ContainsKey(fieldName))
                {
                    retVal = Lden[fieldName];
                }
                else
                {
                    // Recognised prefix but no data: the value is removed and the placeholder is
                    // not excluded.
                    exclude = false;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Imposta il valore dell'indice Livelli ambientali.
        /// </summary>
        /// <param name="fieldName">Nome del segnaposto.</param>
        /// <param name="indexLA">Indice.</param>
        /// <returns>Valore dell'indice.</returns>
        private int SetIndexLivelliAmbientali(string fieldName, int indexLA)
        {
            int index = indexLA;
            // Only index 0 tags take part in paging. Explicit non-zero indices are used as they
            // are and end multiple-page mode.
            if (indexLA == 0) // chi in questo caso() è il mio incremento
            {
                // A Caption tag marks the start of a repeated block. The first Caption uses the
                // current index. Each later Caption advances it. Example: three copies of
                // [[LIVELLO_AMBIENTALE_0_Caption]] after BeginReport map to entries 0, 1 and 2.
                if (fieldName.Contains(CAPTION_PROPERTY))
                {
                    if (!_livelliAmbientaliFirst)
                    {
                        IndexLivelliAmbientali += 1;
                        _livelliAmbientaliMultipli = true;
                    }

                    _livelliAmbientaliFirst = false;
                }
                // Until a second Caption has been seen, index 0 stays 0 and does not follow
                // IndexLivelliAmbientali.
                if (_livelliAmbientaliMultipli)
                {
                    index = IndexLivelliAmbientali;
                }
            }
            else
            {
                _livelliAmbientaliMultipli = false;
            }
            return index;
        }
        /// <summary>
        /// Imposta il valore dell'indice Livelli sorgente.
        /// </summary>
        /// <param name="fieldName">Nome del segnaposto.</param>
        /// <param name="key">Chiave.</param>
        /// <returns>Valore della chiave.</returns>
        private string SetIndexLivelliSorgente(string fieldName, string key)
        {
            string keyNew = key;
            // Same paging scheme as for environmental levels, applied to the source key
            // "SORGENTE_0".
            if (key == $"{PREFIX_TAG_SORGENTE}0") // chi in questo caso() è il mio incremento
            {
                if (fieldName.Contains(CAPTION_PROPERTY))
                {
                    if (!_livelliSorgenteFirst)
                    {
                        // KeyLivelliSorgente must hold integer text by the second Caption, or
                        // int.Parse throws. The exception is then logged by GetField2.
                        KeyLivelliSorgente = (int.Parse(KeyLivelliSorgente) + 1).ToString();
                        keyNew = $"{PREFIX_TAG_SORGENTE}{KeyLivelliSorgente}";
                        _livelliSorgenteMultipli = true;
                    }

                    _livelliSorgenteFirst = false;
                }
                else if (_livelliSorgenteMultipli)
                {
                    keyNew = $"{PREFIX_TAG_SORGENTE}{KeyLivelliSorgente}";
                }
            }
            else
            {
                _livelliSorgenteMultipli = false;
            }
            return keyNew;
        }
        /// <summary>
        /// Prende il campo statistico
        /// </summary>
        /// <param name="fieldName">Campo da considerare.</param>
        /// <param name="indexStat">Indice da considerare.</param>
        /// <returns>Campo o null.</returns>
        private string GetCampoStatistico(string fieldName, int indexStat)
        {
            // The caller has already checked that the key exists, so this indexer does not throw.
            LegacyStatistiche stat = Statistiche[indexStat];
            string retVal = string.Empty;
            if (stat != null)
            {
                string strPercentile = GetPropertyFromField(fieldName);
                // Only properties of the form L<n> are percentiles. For example "L90" looks up
                // percentile 90. Anything else yields an empty string, which is written to the
                // document.
                if (strPercentile[0] == 'L')
                {
                    try
                    {
                        int percentile = Convert.ToInt32(strPercentile.Substring(1));
                        if (stat.Percentili.ContainsKey(percentile))
                        {
                            retVal = stat.Percentili[percentile].ToString();
                        }
                    }
                    catch (FormatException)
                    { }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Prende il livello associato alla sorgente.
        /// </summary>
        private object GetLivelloSorgente(string fieldName)
        {
            string retVal = string.Empty;
            string key = LegacySorgenteLivelli.GetKeyFromTag(fieldName);
            // The key may be redirected to the current page's source block. The original key
            // length is still used below to cut the tag.
            string keyNew = SetIndexLivelliSorgente(fieldName, key);
            if (LivelliSorgenti.ContainsKey(keyNew))
            {
                LegacySorgenteLivelli lra = LivelliSorgenti[keyNew];
                if (fieldName.Contains(CAPTION_PROPERTY))
                {
                    retVal = lra.Caption;
                }
                else
                {
                    // Skips "[[" plus the key plus one separator. The tag is assumed to begin with
                    // exactly that text.
                    string newfield = fieldName.Substring(key.Length + 3);
                    newfield = newfield.Substring(0, newfield.Length - 2);
                    // The rest is "<category>_<quantity>". Example: "diurno_LAeq" gives ["diurno",
                    // "LAeq"].
                    string[] cat = newfield.Split(new[] { '_' });
                    // If only the quantity is given and the source has a single category, that
                    // category is assumed.
                    if (cat.Length == 1 && lra.Livelli.Count == 1)
                    {
                        List<string> catlist = cat.ToList();
                        catlist.Insert(0, lra.Livelli.Keys.First());
                        cat = catlist.ToArray();
                    }
                    if (cat.Length == 2 &&
                         lra.Livelli.ContainsKey(cat[0]) &&
                        lra.Livelli[cat[0]].ContainsKey(cat[1]))
                    {
                        object obj = lra.Livelli[cat[0]][cat[1]];
                        if (obj is double || obj is decimal)
                        {
                            // Numbers are written with one decimal in the current culture.
                            // Example: 63.47 gives "63.5", or "63,5" in an Italian culture.
                            retVal = Convert.ToDouble(obj).ToString("N1");
                        }
                        else if (obj is DateTime)
                        {
                            retVal = ((DateTime)obj).ToString("dd/MM/yyyy HH:mm:ss");
                        }
                        else if (obj is TimeSpan)
                        {
                            TimeSpan t = (TimeSpan)obj;

                            // The day part is shown only from one day upward. Shorter spans are
                            // written as hh:mm:ss.
                            retVal = t.Days >= 1 ? t.ToString("dd\\.hh\\:mm\\:ss") : t.ToString("hh\\:mm\\:ss");
                        }
                        else
                        {
                            // Other types use their own ToString. Strings and ints are written as
                            // they are.
                            retVal = obj.ToString();
                        }
                    }
                }
            }

            return retVal;
        }
        /// <summary>
        /// Sovrascrivere per impostare via codice il valore di un flag all'interno del template.
        /// </summary>
        /// <param name="fieldName">Nome del flag da impostare.</param>
        /// <param name="bgColor">Priorità di colore sfondo.</param>
        /// <param name="fgColor">Priorità di colore del testo.</param>
        /// <param name="exclude">Ritorna true per escludere il segnaposto dalla scrittura.</param>
        /// <param name="lowFieldName">Nome del segnaposto in lowercase.</param>
        /// <returns>Valore del segnaposto o null.</returns>
        protected virtual object GetField2(string fieldName,
            ref WdColor bgColor,
            ref WdColor fgColor,
            ref bool exclude,
            string lowFieldName)
        {
            // The value returned may be a string, a number, a date, FIELD_TO_DEL, or a chart or
            // table object for the caller to render.
            object retText = null;
            try
            {
                // The lowercase name is switched on. Only constants written in lowercase can match
                // here.
                switch (lowFieldName)
            {
                    case FIELD_SORGENTE:
                        retText = Sorgente;
                        break;

                    case FIELD_NOMEOPERATORE:
                        retText = NomeOperatore;
                        break;
                    case FIELD_OVEROBA:
                        retText = overOBA;
                        break;
                    case FIELD_OVERSLM:
                        retText = OverSLM;
                        break;
                    case FIELD_AMPIEZZA_MAX_TONALE:
                        // The range check assumes LivelliAmbientali keys run from 0 to Count-1
                        // without gaps. When out of range, the value stays null.
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].TonePressuredB;
                        }
                        break;
                    case FIELD_DURATA_COMPLESSIVA_MISURA:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].MeasurementTotalLength;
                        }
                        break;
                    case FIELD_DURATA_COMPLESSIVA_SORGENTE:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].TotalSourceLength;
                        }
                        break;
                    case FIELD_DURATA_PERIODO_SORGENTE:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].TimeSlotSourceLength;
                        }
                        break;
                    case FIELD_DURATA_COMPLESSIVA_TONALE:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].ToneActivationTime.ToString();
                        }
                        break;
                    case FIELD_DURATA_IMPOSTATA_SORGENTE:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].ConfiguratedSourceLength.ToString();
                        }
                        break;
                    case FIELD_FREQUENZA_TONALE:
                        retText = LivelliAmbientali[IndexLivelliAmbientali].ToneFrequecy;
                        break;
                    case FIELD_KB:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].Kb;
                        }
                        // K corrections are red when greater than 0 and green when equal to 0.
                        // Only double values get a colour.
                        SetColorSoglia(out bgColor, out fgColor, retText, 0d);
                        break;
                    case FIELD_KI:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].Ki;
                        }
                        SetColorSoglia(out bgColor, out fgColor, retText, 0d);
                        break;
                    case FIELD_KT:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].Kt;
                        }
                        SetColorSoglia(out bgColor, out fgColor, retText, 0d);
                        break;
                    case FIELD_LA:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].LA;
                        // The colour comes from the entry's InputThresholdOver flag and not from
                        // comparing the value.
                        SetColorSoglia(out bgColor, out fgColor, retText, 0,
                            LivelliAmbientali[IndexLivelliAmbientali].InputThresholdOver);
                             }
                        break;
                    case FIELD_LAEQ:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].LAeq;
                        // LAeq is coloured from EmissionThresholdOver.
                        SetColorSoglia(out bgColor, out fgColor, retText, 0,
                            LivelliAmbientali[IndexLivelliAmbientali].EmissionThresholdOver);
                        }
                        break;
                    case FIELD_LARES:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].LR;
                        }
                        break;
                    case FIELD_LC:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].LC;
                        }
                        break;
                    case FIELD_LIV_DIFF:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].LD;
                            // The differential level is coloured only when an entry exists, using
                            // DifferentialThresholdOver.
                            SetColorSoglia(out bgColor, out fgColor, retText, 0,
                                LivelliAmbientali[IndexLivelliAmbientali].DifferentialThresholdOver);
                        }
                        break;
                    case FIELD_RIPETIZIONI_IMPULSI:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].ImpulsesMaxFrequency;
                            // Impulse repetitions are red when above the entry's own threshold.
                            // Value and threshold must be of the same boxed type for a colour to
                            // be set.
                            SetColorSoglia(out bgColor, out fgColor, retText,
                                LivelliAmbientali[IndexLivelliAmbientali].ImpulsesMaxFrequencyThreshold);
                        }
                        break;
                    case FIELD_RIPETIZIONI_IMPULSI_MAX:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].ImpulsesMaxFrequencyThreshold;
                        }
                        break;
                    case FIELD_TEMPO_PARZIALE:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].BonusPartialTime;
                        }
                        break;
                    case FIELD_PERIODO_RIFERIMENTO:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].FasciaOraria;
                        }
                        break;
                    case FIELD_PARAMETRO:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].Parameter;
                        }
                        break;
                    case FIELD_CLASSE_TERRITORIALE_ANALISI:
                        if (IndexLivelliAmbientali >= 0 &&
                             IndexLivelliAmbientali < LivelliAmbientali?.Count)
                        {
                            retText = LivelliAmbientali[IndexLivelliAmbientali].AcusticArea;
                        }
                        break;
                    case FIELD_ANALISI_END:
                        // The end-of-analysis tag writes nothing and moves the rolling index to
                        // the next environmental-level entry. Tags after it read the next entry.
                        retText = null;
                        IndexLivelliAmbientali += 1;
                        break;
                    case FIELD_BEGIN_ENVIRON_BLOCK:
                    case FIELD_END_ENVIRON_BLOCK:
                    case FIELD_BEGIN_LEVEL_BLOCK:
                    case FIELD_END_LEVEL_BLOCK:
                        // Block markers are only structural and are always removed from the
                        // output.
                        retText = FIELD_TO_DEL;
                        break;
                    case FIELD_AMPIEZZA_TONALE_PHON:
                        // This placeholder deliberately yields null.
                        break;
                    default:
                        // The fallback order is source start time or duration, then limits, then
                        // shapes and tables. The first non-null result wins. Only the shape lookup
                        // changes exclude.
                        retText = GetSorgenteField(fieldName);
                        if (retText == null)
                            retText = GetLimiteField(fieldName);
                        if (retText == null)
                        {
                            retText = GetShapeField(fieldName, out exclude);
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and the value found so far is returned, which is null for most
                // cases.
                _log.Log.Error(ex);
            }

            return retText;
        }
    }
}
