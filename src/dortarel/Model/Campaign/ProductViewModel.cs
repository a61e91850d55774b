/*
 * Data shapes for picking a product and its options, arranged as a three-level tree.
 * ProductViewModel holds a list of Choice1ViewModel, and each of those holds a list of
 * Choice2ViewModel. Child entries repeat their parent ids (ProductId, Choice1Id), so they can be
 * matched back to their parent when handled outside the tree. SelectedProduct records one pick as
 * plain ids, not object references. Every class carries the same IsSynced/IsUpdated pair.
 */
using System.Collections.Generic;

namespace dortarel.Model.Campaign
{
    public class Choice1ViewModel
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public List<Choice2ViewModel> Choice2 { get; set; }
        public bool IsSynced { get; set; }
        public bool IsUpdated { get; set; }
    }

    public class Choice2ViewModel
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int Choice1Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public bool IsSynced { get; set; }
        public bool IsUpdated { get; set; }
    }

    public class ProductViewModel
    {
        public int Id { get; set; }
        public string ProductName { get; set; }
        public string ProductGroup { get; set; }
        public List<Choice1ViewModel> Choice1 { get; set; }
        public bool IsSynced { get; set; }
        public bool IsUpdated { get; set; }
    }

    public class SelectedProduct
    {
        public int ProductId { get; set; }
        /// <summary>
        /// Nullable, so a selection can stop at the product or at the first choice level. Null
        /// means nothing was picked at that level.
        /// </summary>
        public int? Choice1Id { get; set; }
        public int? Choice2Id { get; set; }
        public string ProductName { get; set; }
        public bool IsSynced { get; set; }
        public bool IsUpdated { get; set; }
    }
}
