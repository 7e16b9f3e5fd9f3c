namespace ShajraWirasat;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // The DPI mode has to be set before the first window is created.
#if NETCOREAPP3_0_OR_GREATER
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());
    }
}
