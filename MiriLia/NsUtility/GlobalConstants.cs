namespace MiriLia.NsUtility
{
    public static class GlobalConstants
    {
        /// <summary>The time integrations whose levels are equivalent levels (Leq).</summary>
        public static readonly string[] INTEGRATION_FOR_LEQ = ["LEQ", "LIN"];
    }
}
