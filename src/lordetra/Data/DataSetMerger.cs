/*
 * Merges source rows into a target table, taking the first table when given DataSets. A null or
 * table-less argument on either side makes the call do nothing.
 */
using System.Data;

namespace lordetra.Data
{
    public class DataSetMerger
    {
        public static void merge(DataSet target, System.Data.DataTable source)
        {
            DataTable targetTable = null, sourceTable = null;
            if (target != null)
                if (target.Tables.Count > 0)
                    targetTable = target.Tables[0];

            sourceTable = source;

            merge(targetTable, sourceTable);
        }
        public static void merge(DataSet target, System.Data.DataSet source)
        {
            DataTable targetTable = null, sourceTable = null;
            if (target != null)
                if (target.Tables.Count > 0)
                    targetTable = target.Tables[0];

            if (source != null)
                if (source.Tables.Count > 0)
                    sourceTable = source.Tables[0];

            merge(targetTable, sourceTable);

        }

        public static void merge(DataTable target, DataTable source)
        {
            if (target == null)
                return;
            if (source == null)
                return;

            // preserveChanges true keeps the target's pending values where rows match by primary
            // key. MissingSchemaAction.Ignore drops source columns the target lacks instead of
            // adding them.
            target.Merge(source, true, MissingSchemaAction.Ignore);

        }
    }
}
