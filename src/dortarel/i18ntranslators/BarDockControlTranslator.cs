/*
 * Translates the captions of every item owned by a dock control's BarManager, and does so only
 * once per manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraBars;
using i18n;

namespace dortarel.i18ntranslators
{
    class BarDockControlTranslator : ITranslator
    {
        public void translate(Object p)
        {
            BarDockControl bc = (BarDockControl)p;
            BarManager manager = bc.Manager;
            // A dock control not yet attached to a manager has no items to translate.
            if (manager == null)
                return;
            // Several dock controls can share one manager, so the manager's hash code is recorded
            // to avoid translating the same captions twice.
            int hash = manager.GetHashCode();
            if (translatedBars.Contains(hash))
                return;
            translatedBars.Add(hash);
            for (int i = 0; i < manager.Items.Count; i++)
            {
                manager.Items[i].Caption = i18n.i18n.t(manager.Items[i].Caption);
            }
        }
        /// <summary>
        /// The list is static and private and is never emptied here, so a manager is translated
        /// once for the life of the process.
        /// </summary>
        static List<int> translatedBars = new List<int>();
    }
}
