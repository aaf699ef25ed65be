namespace TORBENIX
{
    internal static class TORBENIX
    {
        /// <summary>
        /// True while the product runs as an evaluation copy; nothing here unlocks it.
        /// </summary>
        public static bool Eval => true;
    }
}
