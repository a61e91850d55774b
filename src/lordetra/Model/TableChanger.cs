/*
 * Moves a whole table's content from a source table to a destination table. The move fails if
 * either table is locked by a user, or if the destination is occupied and the user lacks the
 * permission to move onto an occupied table. Any pre-discount moves with the content and is
 * cleared on the source. The move itself is one DataService call, given a suffix of user name and
 * time, and its result is returned.
 */
using lordetra.Data;

namespace lordetra.Model
{
    public class TableChanger
    {
        private string source;
        private string destination;

        public TableChanger(string source, string destination)
        {
            this.source = source;
            this.destination = destination;
        }

        public string execute()
        {
            Locked locked;
            if (LockManager.getInstance().isLocked(source, out locked))
                throw new SefException("Kaynak Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi.");
            if (LockManager.getInstance().isLocked(destination, out locked))
                throw new SefException("Hedef Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi.");
            // Occupancy is checked only for users who do not have DoluMasayaMasaTasima.
            if (!PermissionModel.getInstance().hasPermissonFor(Permissions.DoluMasayaMasaTasima)) {
                if (TableChecker.isTableOccupied(destination)) {
                    throw new SefException("Yetkiniz yok. (Sadece boş masalara taşıma yapabilirsiniz.)");
                }
            }
            
            if (!LockManager.getInstance().isLocked(destination, out locked))
            {
                if (locked.userName == "")
                    LockManager.getInstance().setLock(destination, false);
            }
            // The pre-discount is moved before the content, and an empty value means there is none
            // to move.
            string s = DataService.get().getPreDiscount(source);
            if(!string.IsNullOrEmpty(s)) {
                DataService.get().setPreDiscount(destination, s);
                DataService.get().setPreDiscount(source, "");
            }
    
            string result= DataService.get().moveTableContent(source, destination, "/" + LoginModel.getUserName() + "/" + System.DateTime.Now.ToShortTimeString());
            // After the move, the destination is unlocked when isLocked reports it as not locked.
            if(!LockManager.getInstance().isLocked(destination, out locked))
            {
                LockManager.getInstance().setUnLock(destination);
            }
            return result;
        }
    }
}
