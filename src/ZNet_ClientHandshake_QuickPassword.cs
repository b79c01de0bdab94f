using HarmonyLib;

namespace DranoTia
{
    // When a join started by the quick-connect button asks for a password and
    // one is stored, answer the handshake with it instead of waiting for the
    // vanilla password dialog.
    [HarmonyPatch(typeof(ZNet), "RPC_ClientHandshake")]
    internal static class ZNet_ClientHandshake_QuickPassword
    {
        internal static bool Pending;

        private static void Postfix(ZNet __instance, object[] __args)
        {
            // Cleared on the first handshake whatever happens next, so the stored password is
            // tried at most once per button press.
            if (!Pending)
                return;
            Pending = false;

            // The second handshake argument is read as the password-required flag; anything else
            // counts as false.
            bool needPassword = __args != null && __args.Length > 1
                                && __args[1] is bool b && b;
            var pw = Cfg.QuickPassword.Value;
            if (!needPassword || string.IsNullOrEmpty(pw))
                return;   // the vanilla dialog handles: no password, or none stored

            Util.Call(__instance, "OnPasswordEntered", new object[] { pw });
            Plugin.LogInfo("Schnellzugriff: gespeichertes Passwort verwendet");
        }
    }
}
