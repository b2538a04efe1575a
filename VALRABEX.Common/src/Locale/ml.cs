namespace VALRABEX.Common.Locale
{
    /// <summary>
    /// Texts looked up by id in the shared table (as "ml&lt;id&gt;"); the default text is given
    /// where the table lacks the id.
    /// </summary>
    public static class ml
    {
        public static string ml_string(int id, string defaultText)
        {
            return ml_string("" + id, defaultText);
        }

        public static string ml_string(string id, string defaultText)
        {
            string key = "$ml" + id;
            string text = Loc.S(key);
            return text == key ? defaultText : text;
        }
    }
}
