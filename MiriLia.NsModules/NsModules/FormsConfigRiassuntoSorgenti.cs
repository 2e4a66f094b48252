/*
 * Typed extension properties over two stored FormsConfig slots: each getter turns a slot still
 * holding a JSON token into its view model, and the setter stores the view model itself.
 */
using MiriLia.NsModules.ViewModel;
using Newtonsoft.Json.Linq;

namespace MiriLia.NsModules
{
    public static class FormsConfigRiassuntoSorgenti
    {
        extension(FormsConfig config)
        {
            /// <summary>The sources summary as last closed, read back from the settings file when needed.</summary>
            public RiassuntoSorgentiVM RiassuntoSorgenti
            {
                get
                {
                    // The converted object replaces the token, so later reads skip the conversion
                    // and return the same instance; a null slot or one of another type reads as
                    // null through the as cast.
                    if (config.RiassuntoSorgentiSalvato is JToken salvato)
                        config.RiassuntoSorgentiSalvato = salvato.ToObject<RiassuntoSorgentiVM>();
                    return config.RiassuntoSorgentiSalvato as RiassuntoSorgentiVM;
                }
                set => config.RiassuntoSorgentiSalvato = value;
            }

            /// <summary>The per-period summary as last closed.</summary>
            public SorgentiPerPeriodoVM SorgentiPerPeriodo
            {
                get
                {
                    if (config.SorgentiPerPeriodoSalvato is JToken salvato)
                        config.SorgentiPerPeriodoSalvato = salvato.ToObject<SorgentiPerPeriodoVM>();
                    return config.SorgentiPerPeriodoSalvato as SorgentiPerPeriodoVM;
                }
                set => config.SorgentiPerPeriodoSalvato = value;
            }
        }
    }
}
