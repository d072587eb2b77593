using System;

namespace HT_Bridge
{
    public static class Bridge_Controller
    {
        public static bool GetAllowVisitor() { throw new NotImplementedException("Step 10"); }
        public static void ChangeAllowVisitor(bool allow) { throw new NotImplementedException("Step 10"); }
    }
}
