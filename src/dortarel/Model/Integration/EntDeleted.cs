/*
 * Wraps a single integer HeaderId, which stays 0 until set.
 */
namespace dortarel.Model.Integration
{
    public class EntDeleted
    {
        public int HeaderId { get; set; }
    }
}
