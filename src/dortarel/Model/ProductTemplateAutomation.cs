/*
 * Switches the active product template automatically from schedule rows in the
 * ProductTemplateAutomation table. tick is meant to be called repeatedly and runs at most once a
 * minute. It finds the first row in Id order whose day, date and time window covers the current
 * moment and makes that template active, or clears the active template when no row matches.
 * getData caches the rows for 30 minutes, and save writes the cached table back.
 */
using System;
using System.Data;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;

namespace dortarel.Model
{
    public class ProductTemplateAutomation
    {
        static DateTime lastLoad = DateTime.Now;
        static DataTable data;

        public static DataTable getData()
        {
            if (data == null || (DateTime.Now - lastLoad).TotalMinutes > 30)
            {
                lastLoad = DateTime.Now;
                data = DataService.get().getDataTableDirectly("select * from ProductTemplateAutomation order by Id");
            }
            return data;
        }

        public static void save()
        {
            DataService.get().saveDataTable("ProductTemplateAutomation", data ?? getData());
        }

        /// <summary>
        /// Starts a day in the past so the first tick runs its check at once.
        /// </summary>
        static DateTime lastTick = DateTime.Now.AddDays(-1);
        public static void tick()
        {
            // With no rows the method returns before updating lastTick, leaving any template set
            // by other means untouched.
            if (getData().Rows.Count == 0)
            {
                return;
            }
            if ((DateTime.Now - lastTick).TotalMinutes < 1)
            {
                return;
            }
            lastTick = DateTime.Now;

            foreach (DataRow row in getData().Rows)
            {
                string newTemplate = matches(row);
                if (newTemplate != null)
                {
                    string oldTemplate = DataService.get().getNamedValue("ActiveProductTemplate");
                    if (newTemplate.Equals(oldTemplate))
                    {
                        //already active
                        return;
                    }

                    LogManager.log("HAPPY HOUR DEVREYE GIRDI:" + newTemplate);
                    ProductTemplatesModel.setActiveProductTemplate(newTemplate);
                    return;
                }
            }
            //during happy hour done
            string active = DataService.get().getNamedValue("ActiveProductTemplate");
            // Reached when rows exist but none match; any active template, including one chosen by
            // hand, is cleared.
            if (string.IsNullOrEmpty(active))
            {
                return;
            }
            LogManager.log("HAPPY HOUR DEVREDEN CIKTI:" + active);
            ProductTemplatesModel.setActiveProductTemplate("");

        }

        static string matches(DataRow row)
        {
            DateTime dateStart = DataService.getDateTime(row["DateStart"], DateTime.Now.AddYears(-100));
            // A missing DateEnd defaults to a hundred years ago, so today is always later and such
            // a row never matches.
            DateTime dateEnd = DataService.getDateTime(row["DateEnd"], DateTime.Now.AddYears(-100));
            string templateName = DataService.getString(row["TemplateName"]);
            string timeStart = DataService.getString(row["TimeStart"]);
            string timeEnd = DataService.getString(row["TimeEnd"]);
            string daysOfWeek = DataService.getString(row["DaysOfWeek"]);
            int currentDayOfWeek = (int)DateTime.Now.DayOfWeek;
            // Days are matched by digit, with Sunday as 0 and Saturday as 6, so DaysOfWeek "12345"
            // covers Monday to Friday.
            if (daysOfWeek.Contains("" + currentDayOfWeek) == false)
            {
                return null;
            }
            if (DateTime.Now.Date < dateStart)
            {
                return null;
            }
            if (DateTime.Now.Date > dateEnd)
            {
                return null;
            }
            string timeNow = DateTime.Now.ToString("HH:mm");
            // Times are compared as HH:mm strings with both ends inclusive. With 17:00 to 19:00,
            // 19:00 matches and 19:01 does not, and a window such as 22:00 to 02:00 never matches.
            if (timeNow.CompareTo(timeStart) < 0)
            {
                return null;
            }
            if (timeNow.CompareTo(timeEnd) > 0)
            {
                return null;
            }
            return templateName;
        }
    }
}
