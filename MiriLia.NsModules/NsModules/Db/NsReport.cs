using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.Db
{
    /// <summary>A report of an open project: its stored settings and the header data it gives the templates.</summary>
    public class NsReport
    {
        public NsReport(Report report, NsProject project, Licenze.License license)
        {
            Internal = report;
            Project = project;
            License = license;
        }

        public Report Internal { get; }
        public NsProject Project { get; }
        /// <summary>The licence under which the report was made.</summary>
        public Licenze.License License { get; }
        /// <summary>True for the report being written now.</summary>
        public bool IsCurrentReport { get; set; }

        /// <summary>The header data of the templates: who, where, in which conditions and with which instruments, from config.</summary>
        public ReportTemplateGeneral GetReportGeneral(NsProject project, ReportConfig config)
        {
            var generale = Intestazione(config, Configurator.Instance.SistemiDiMisura.FirstOrDefault(s => s.Name == config.SistemaDiMisura)?.StrumentiMisurazione);
            generale.LowFrequencyAnalysis = project?.Building?.EquipmentLowFrequency ?? false;
            generale.HighFrequencyAnalysis = project?.Building?.EquipmentHighFrequency ?? false;
            return generale;
        }

        /// <summary>Who, where and in which conditions from config, with the instruments given.</summary>
        public static ReportTemplateGeneral Intestazione(ReportConfig config, List<StrumentoMisurazione> strumentazione) => new ReportTemplateGeneral
        {
            Località = config.Località,
            Cliente = config.Cliente,
            IndirizzoCliente = config.IndirizzoCliente,
            Responsabile = config.Responsabile,
            IndirizzoResponsabile = config.IndirizzoResponsabile,
            ContattiResponsabile = config.ContattiResponsabile,
            CertificatoResponsabile = config.CertificatoResponsabile,
            Sperimentatore = config.Sperimentatore,
            Note = config.Note,
            Temperatura = config.TemperaturaAmbiente,
            Pressione = config.PressioneAtmosferica,
            Umidità = config.UmiditàRelativa,
            MeasurementsDate = config.MeasurementsDate,
            Strumentazione = strumentazione,
            RegSensibilità = config.RegolazioneSensibilitàAcustica,
        };
    }
}
