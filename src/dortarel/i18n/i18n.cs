using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace i18n
{
    /// <summary>
    /// Translates a control or form; registered per type name with i18n.register.
    /// </summary>
    public interface ITranslator
    {
        void translate(Object p);
    }

    /// <summary>
    /// Texts are written in the program's own language; t formats them with their arguments, and
    /// p/pf hand controls to the translator registered for their type.
    /// </summary>
    public static class i18n
    {
        private static readonly Dictionary<string, ITranslator> translators = new Dictionary<string, ITranslator>();

        public static void register(ITranslator translator, string[] typeNames)
        {
            foreach (string typeName in typeNames)
                translators[typeName] = translator;
        }

        public static string t(this string text)
        {
            return text;
        }

        public static string t(string text, params object[] args)
        {
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        /// <summary>
        /// Dynamic text, built at run time: passed on without a lookup.
        /// </summary>
        public static string dt(string text)
        {
            return text;
        }

        public static void p(object o)
        {
            ITranslator translator;
            if (o != null && translators.TryGetValue(o.GetType().FullName, out translator))
                translator.translate(o);
        }

        public static void pf(Form form)
        {
            ITranslator translator;
            if (translators.TryGetValue("form", out translator))
                translator.translate(form);
        }
    }
}
