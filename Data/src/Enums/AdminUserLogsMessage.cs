/*
 * Enumerates four user log message values; their declaration order gives them the underlying
 * numbers zero to three.
 */
namespace Data.Enums
{
    public enum AdminUserLogsMessage
    {
        Logowanie_do_systemu,
        Przeglądanie_lekcji_numer,
        Potwierdzenie_oświadczenia_po_lekcji_numer,
        Przystąpienie_do_testu_po_lekcji_numer
    }
}
