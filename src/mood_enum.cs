namespace InThePit_XNA
{
    /// <summary>
    /// An enemy's mood. sprite_class compares moods by this declared order, so a startle only
    /// raises a mood toward scared, and only moods below angry may switch to angry.
    /// </summary>
    public enum mood_enum
    {
        neutral,
        curious,
        scared,
        angry,
        invincible
    }
}
