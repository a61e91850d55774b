/*
 * Holds a single shared instance that forwards table lock queries and changes to the data service.
 */
using lordetra.Data;

namespace lordetra.Model {
    public class LockManager {
        private static LockManager instance;

        /// <summary>
        /// Only this method respects the table-lock feature flag; forced locks and unlocks always
        /// go through.
        /// </summary>
        public void setLock(string table, bool printlocked=false) {
            if (FeatureManager.getInstance().isTableLocksEnabled())
                DataService.get().setTableLock(table, true, printlocked);
        }

        public static LockManager getInstance() {
            if (instance == null) {
                instance = new LockManager();
            }
            return instance;
        }

        public bool isLocked(string p, out Locked locked) {
            return DataService.get().isTableLocked(p, out locked);
        }

        public bool isLockedTerminal(string p, out Locked locked)
        {
            return DataService.get().isTableLockedTerminal(p, out locked);
        }

        public void setUnLock(string p) {
            DataService.get().setTableLock(p, false, false);
        }

        public void setLockForced(string table) {
            DataService.get().setTableLock(table, true, false);
        }
    }
}
