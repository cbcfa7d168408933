using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Velmera
{
    /// <summary>
    /// The product's one string table: the texts that several files look up by number
    /// (the ids are shared by every file). Read once from the embedded file strings.txt,
    /// one "id&lt;TAB&gt;text" a line; \n, \t and \\ in a text stand for a line break, a tab
    /// and a backslash.
    /// </summary>
    public static class StringTable
    {
        /// <summary>
        /// The table is loaded once, on first use. A missing resource or a bad line makes the type
        /// initializer fail, and every later call then throws TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<int, string> maTexts = Load();

        public static string Get(int tnId)
        {
            string lcText;
            // An unknown id throws instead of returning an empty text.
            if (!maTexts.TryGetValue(tnId, out lcText))
                throw new KeyNotFoundException("String table id " + tnId + " not found");
            return lcText;
        }

        private static Dictionary<int, string> Load()
        {
            Dictionary<int, string> laTexts = new Dictionary<int, string>();
            // The name is the assembly's default namespace plus the file name. Renaming either one
            // makes the stream null.
            using (Stream loStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Sydalia.strings.txt"))
            using (StreamReader loReader = new StreamReader(loStream))
            {
                string lcLine;
                while ((lcLine = loReader.ReadLine()) != null)
                {
                    int lnTab = lcLine.IndexOf('\t');
                    // Lines with no tab, or with the tab in first place, are skipped. A
                    // non-numeric id throws, and a repeated id keeps the later text.
                    if (lnTab < 1) continue;
                    laTexts[int.Parse(lcLine.Substring(0, lnTab))] = Unescape(lcLine.Substring(lnTab + 1));
                }
            }
            return laTexts;
        }

        private static string Unescape(string tcText)
        {
            if (tcText.IndexOf('\\') < 0) return tcText;
            System.Text.StringBuilder loText = new System.Text.StringBuilder();
            for (int i = 0; i < tcText.Length; i++)
            {
                char lcChar = tcText[i];
                // Any other escaped character is kept without its backslash ("\q" gives "q"). A
                // lone backslash at the end stays.
                if (lcChar == '\\' && i + 1 < tcText.Length)
                {
                    char lcNext = tcText[++i];
                    loText.Append(lcNext == 'n' ? '\n' : lcNext == 't' ? '\t' : lcNext == 'r' ? '\r' : lcNext);
                }
                else loText.Append(lcChar);
            }
            return loText.ToString();
        }
    }

    /// <summary>The string table under the name src/Velmera/branomex.cs uses.</summary>
    public static class StringStore { public static string Get(int tnId) => StringTable.Get(tnId); }

    public partial class branomex
    {
        /// <summary>The string table under the name src/tranpluspos/tranposplus.confdigitalclientfilter.cs uses.</summary>
        public string gfGetErrorMessage(int tnId) => StringTable.Get(tnId);
    }
}

namespace globalreports
{
    /// <summary>The string table under the name src/globalreports/globaldetails.portfolioposition.cs uses.</summary>
    public static class StringPool { public static string Get(int tnId) => Velmera.StringTable.Get(tnId); }
}

namespace MyProject
{
    /// <summary>The string table under the name src/AldeRia/branomex.settlementmaster.cs uses.</summary>
    public static class Application
    {
        public static class app_messageDictionary { public static string getmessgae(int tnId) => Velmera.StringTable.Get(tnId); }
    }
}

namespace Compatibility.VisualBasic.Interaction
{
    /// <summary>The string table under the name src/dematconfirmation/dematconf.clientlisttable.cs uses.</summary>
    public static class Interaction { public static string LookUpMessage(int tnId) => Velmera.StringTable.Get(tnId); }
}
