using System;

namespace LD29
{
    /// <summary>
    /// Entry point; the using block disposes the game and its graphics resources when Run returns.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
