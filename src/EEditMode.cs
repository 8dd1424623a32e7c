/// <summary>
/// The app's edit mode, chosen from the mode menu. It decides what a row click opens.
/// </summary>
public enum EEditMode
{
    Normal,
    Info,
    Timer,
    Zwave,
    Recording,
    EditUI,
    ForceTimer,
    TimerCalendar,
    Favorites
}
