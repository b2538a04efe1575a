namespace LorroRiaTools
{
    public static class GMTools
    {
        /// <summary>
        /// MD5 of the text as lower-case hex, as the CRM expects passwords at login.
        /// </summary>
        public static string MMD(string text)
        {
            return VALRABEX.Common.Util.MD5_ComputeHexaHash(text);
        }
    }
}
