namespace ShajraWirasat;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // The DPI mode has to be set before the first window is created.
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());
    }
}
