namespace Medieval
{
    // The program's start: what the game's executable does with this assembly.
    public static class Program
    {
        public static void Main()
        {
            MyMedievalGame.SetupBasicGameInfo();
            MyMedievalGame.SetupPerGameSettings();
            new MyMedievalGame().Run();
        }
    }
}
