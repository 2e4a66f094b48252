/*
 * Units a measure may carry; NonDefinito, zero, is the default.
 */
namespace MiriLia.NsModules.Db;

public enum UnitàDiMisura
{
    NonDefinito,
    dB,
    AcousticalQuantities_Db,
    SPL,
    Pesata,
    UnitarioNormalizzato,
}
