using LD29;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SinkingTower.Tests
{
    /// <summary>
    /// Runs the real Game1 in the X display that .ci/run provides. After each of Game1's own
    /// updates, the test's step(frame) may move the pointer, press with xdotool or read Game1's
    /// fields, and returns false when it is done; a game past 900 frames is stopped.
    /// </summary>
    class GameProbe : Game1
    {
        // Games are kept, not disposed: Mesa crashes when SDL makes a second GL context after
        // the first game has shut SDL down.
        static readonly List<GameProbe> played = new List<GameProbe>();
        readonly Func<int, bool> step;
        public int Frames;
        public bool CaptureNext;
        public Color[] Screen;

        GameProbe(Func<GameProbe, Func<int, bool>> script)
        {
            step = script(this);
        }

        public static GameProbe Play(Func<GameProbe, Func<int, bool>> script)
        {
            var game = new GameProbe(script);
            played.Add(game);
            try
            {
                game.Run();
            }
            finally
            {
                Xdo("mouseup 1 keyup Escape");
            }
            return game;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Frames++;
            if (!step(Frames) || Frames >= 900)
            {
                Exit();
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (CaptureNext)
            {
                Screen = new Color[800 * 600];
                GraphicsDevice.GetBackBufferData(Screen);
                CaptureNext = false;
            }
        }

        public Color Pixel(int x, int y)
        {
            return Screen[y * 800 + x];
        }

        /// <summary>
        /// A click at window point (x, y) that starts at frame start: the pointer moves there,
        /// the button goes down five frames later (after a Draw has seen the pointer) and up
        /// five frames after that.
        /// </summary>
        public void Click(int frame, int start, int x, int y)
        {
            if (frame == start)
            {
                Mouse.SetPosition(x, y);
            }
            if (frame == start + 5)
            {
                Xdo("mousedown 1");
            }
            if (frame == start + 10)
            {
                Xdo("mouseup 1");
            }
        }

        public T Get<T>(string field)
        {
            return (T)typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        public void Set(string field, object value)
        {
            typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, value);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(Game1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, args);
        }

        public static void Xdo(string args)
        {
            using (var process = Process.Start("xdotool", args))
            {
                process.WaitForExit();
            }
        }
    }
}
