/*
 * Carries a table lock's user name and state for lock queries.
 */
using lordetra.Data;

namespace lordetra.Model {
    public class Locked {
        public string userName { get; set;}
        public bool locked { get; set;}
    }
}
