// The player: stands where Unity stands around the game's scripts (see README).
static class Program
{
    static int Main(string[] args)
    {
        return 0;
    }
}
