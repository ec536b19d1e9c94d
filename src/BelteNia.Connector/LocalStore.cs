/*
 * Stores the settings, the print history and the pending print jobs as JSON, one file per name,
 * under a BelteNia.Connector folder in the user's local application data. Loading a file that does
 * not exist gives a new default object. Saving creates the folder first, then overwrites the whole
 * file.
 */
using System.Text.Json;
namespace BelteNia.Connector;
public static class LocalStore{
    /// <summary>
    /// This is a property, so the path is worked out again on each access; the tests set
    /// XDG_DATA_HOME, which .NET reads for this folder on Linux, to send later loads and saves to a
    /// fresh directory.
    /// </summary>
    private static string Dir=>Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"BelteNia.Connector");
    private static T Load<T>(string name)where T:new(){var path=Path.Combine(Dir,name+".json");return File.Exists(path)?JsonSerializer.Deserialize<T>(File.ReadAllText(path))!:new();}
    private static void Save(string name,object value){Directory.CreateDirectory(Dir);File.WriteAllText(Path.Combine(Dir,name+".json"),JsonSerializer.Serialize(value));}
    public static AppSettings LoadSettings()=>Load<AppSettings>("settings"); public static void SaveSettings(AppSettings settings)=>Save("settings",settings);
    public static List<HistoryEntry> LoadHistory()=>Load<List<HistoryEntry>>("history"); public static void SaveHistory(List<HistoryEntry> history)=>Save("history",history);
    public static List<PrintJob> LoadPending()=>Load<List<PrintJob>>("pending"); public static void SavePending(List<PrintJob> pending)=>Save("pending",pending);
}
