namespace teltaVik.Login
{
    /// <summary>
    /// Anmeldestatus von teltaVik. Jede Funktion, die das Modell ändert, prüft ihn zuerst.
    /// </summary>
    public static class LoginManager
    {
        public static bool IsLoggedIn { get; private set; }
    }
}
