/*
 * Lists product kinds with explicit values 0 to 3, so each number stays fixed even if members are
 * reordered.
 */
namespace lordetra.Data
{
    public enum ProductTypes
    {
        Normal = 0, Custom = 1, OransalKuver = 2, SabitFiyatliKuver = 3
    }
}
