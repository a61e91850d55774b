/*
 * Runs a fixed list of validity checks and merges their outcomes into one pass or fail answer. It
 * also builds two numbered text blocks, one of failure messages and one of warnings; the answer is
 * true only when no check fails.
 */
using System.Collections.Generic;

namespace lordetra.Data.Checks
{
    public class CheckManager : IValidityCheck
    {
        private List<IValidityCheck> checks = new List<IValidityCheck>()
        {
            new DateTimeCheck(),
            new InternationalFormatsCheck(),
        };

        public bool IsValid()
        {
            bool result = true;
            int counter = 1;
            foreach (IValidityCheck c in checks)
            {
                if (!c.IsValid())
                {
                    result = false;

                    // One counter numbers both blocks, so entries count up across messages and
                    // warnings together: a first check that fails and also warns yields message 1
                    // and warning 2.
                    messages = messages + (counter++) + "- " + c.getMessage() + "\n";
                }
                if (!string.IsNullOrEmpty(c.getWarning()))
                {
                    warnings = warnings + (counter++) + "- " + c.getWarning() + "\n";
                }
            }
            return result;
        }

        private string messages = "";
        private string warnings = "";

        public string getMessage()
        {
            return messages;
        }

        public string getWarnings()
        {
            return warnings;
        }

        public string getWarning()
        {
            return null;
        }
    }
}
