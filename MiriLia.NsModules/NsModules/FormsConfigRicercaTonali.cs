/*
 * Adds a typed ConfRicercaTonali property to FormsConfig: a JSON token found in its stored slot is
 * converted once into ConfRicercaTonaliVM and written back.
 */
using MiriLia.NsModules.ViewModel;
using Newtonsoft.Json.Linq;

namespace MiriLia.NsModules
{
    public static class FormsConfigRicercaTonali
    {
        extension(FormsConfig config)
        {
            /// <summary>The tonal search settings last confirmed, read back from the settings file when needed.</summary>
            public ConfRicercaTonaliVM ConfRicercaTonali
            {
                get
                {
                    if (config.ConfRicercaTonaliSalvata is JToken salvata)
                        config.ConfRicercaTonaliSalvata = salvata.ToObject<ConfRicercaTonaliVM>();
                    // A slot that is neither a token nor a ConfRicercaTonaliVM reads as null.
                    return config.ConfRicercaTonaliSalvata as ConfRicercaTonaliVM;
                }
                set => config.ConfRicercaTonaliSalvata = value;
            }
        }
    }
}
