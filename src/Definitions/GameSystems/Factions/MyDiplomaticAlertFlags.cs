/*
 * Two constant flag values that mark which of two parties a diplomatic alert concerns.
 */
namespace Medieval.Definitions.GameSystems.Factions
{
    public static class MyDiplomaticAlertFlags
    {
        public const int Party1 = 1;
        public const int Party2 = 2;
    }
}
