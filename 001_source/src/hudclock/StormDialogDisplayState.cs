namespace hudclock.src.model
{
    public enum StormDialogDisplayState
    {
        ALWAYS,
        TRIGGER_ONLY,
        NEVER
    };
}
