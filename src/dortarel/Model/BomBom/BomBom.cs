/*
 * A plain data record that extends SayimDetay with product, option and menu fields and two
 * sync-state flags. It has no logic of its own, and Quantity is held as a string rather than a
 * number.
 */
using dortarel.Model.Count;

namespace dortarel.Model.BomBom
{
    public class BomBom : SayimDetay
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public string Quantity { get; set; }
        public string OptionsName { get; set; }
        public string OptionsName2 { get; set; }
        public string Menu { get; set; }
        public int OptionsId { get; set; }
        public bool MaliyetDahil { get; set; }
        public bool IsSynced { get; set; }
        public bool IsUpdated { get; set; }
    }
}
