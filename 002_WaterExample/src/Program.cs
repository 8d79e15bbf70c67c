/*
 * Creates the game, runs its loop until exit, then disposes it.
 */
namespace WaterExample
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Game1 g = new Game1())
                g.Run();
        }
    }
}
