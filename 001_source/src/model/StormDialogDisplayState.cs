namespace hudclock.src.model
{
    /// <summary>
    /// Keep these numbers fixed, since a serialized enum is stored as its number and renumbering
    /// changes saved settings.
    /// </summary>
    public enum StormDialogDisplayState
    {
        TRIGGER_ONLY = 1,  /* Only if temporal storm is in some States */
        ALWAYS = 0, /* Always shown */
        NEVER = 2, /* Never shown */
    }
}
