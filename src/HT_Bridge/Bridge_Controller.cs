namespace HT_Bridge
{
    /// <summary>
    /// Stand-in: the classroom bridge is not in this library. This keeps only the allow-visitor flag, in
    /// memory, so ucCARollCall's visitor check box shows what was last set.
    /// </summary>
    public static class Bridge_Controller
    {
        private static bool allowVisitor = false;

        public static bool GetAllowVisitor() { return allowVisitor; }
        public static void ChangeAllowVisitor(bool allow) { allowVisitor = allow; }
    }
}
