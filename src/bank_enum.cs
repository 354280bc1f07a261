namespace InThePit_XNA
{
    /// <summary>
    /// The sound banks. Each value is the bank's slot in main_class's soundbank and wavebank
    /// arrays, as its constructor fills them.
    /// </summary>
    public enum bank_enum
    {
        bank_root = 0,
        bank_archer = 1,
        bank_creature = 2,
        bank_dwayne = 3,
        bank_gladius = 4,
        bank_hints = 5,
        bank_king = 6,
        bank_lantern = 7,
        bank_level = 8,
        bank_nondiegetic = 9,
        bank_piger = 10,
        bank_princess = 11,
        bank_thieves = 12,
        bank_time = 13,
        bank_tutorial = 14,
        bank_wizard = 15
    }
}
