/// <summary>
/// Holds two settable options, defaulting to allowing schedule conflicts and a preset Test string.
/// </summary>
public class AyConfig
    {
        public bool AllowScheduleConflicts { get; set; } = true;
        public string Test { get; set; } = "AyaNova server ";
    }
